/*
 * Checks how a CommandChain runs steps given as dictionaries, as quest and command set data give
 * them. The commands run in order, and the chain hands itself to its completion callback. A
 * failing command halts the chain. An unknown command name is dropped when the chain is built. Log
 * lines are caught from Host.LogWritten, so a test can see which LOG steps ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kitty.Command;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Kitty.Tests.Commands
{
    [Collection("Engine")]
    public class CommandChainTests : IDisposable
    {
        /// <summary>
        /// Every text logged through the host during the test, whatever its type; the LOG steps'
        /// texts are picked out by their ending.
        /// </summary>
        private readonly List<string> logLines = new List<string>();
        /// <summary>
        /// Each chain handed to the completion callback; it stays empty while a chain is halted.
        /// </summary>
        private readonly List<CommandChain> completedChains = new List<CommandChain>();

        public CommandChainTests()
        {
            Host.LogWritten += OnLogWritten;
        }

        public void Dispose()
        {
            // Host.LogWritten is static, so the handler added for this test instance is removed
            // here; without this, later tests would keep adding lines to this list.
            Host.LogWritten -= OnLogWritten;
        }

        private void OnLogWritten(LogType type, string text)
        {
            logLines.Add(text);
        }

        // A step of a chain as the quest and command set data give it: the command's name and its parameters.
        private static Dictionary<string, object> Step(string command, params object[] parameters)
        {
            Dictionary<string, object> step = new Dictionary<string, object> { { "command", command } };
            // Parameters come in key/value pairs, and a last key with no value is dropped. For
            // example, Step("LOG", k, "a") gives {command: LOG, k: "a"}.
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                step[(string)parameters[i]] = parameters[i + 1];
            }
            return step;
        }

        private static List<object> Steps(params Dictionary<string, object>[] steps)
        {
            // The chain takes its steps as a list of objects, so each dictionary is cast.
            return steps.Cast<object>().ToList();
        }

        [Fact]
        public void TheChainRunsItsCommandsOneAfterAnother_InTheirOrder_ThenCompletes()
        {
            CommandChain chain = new CommandChain(null, null, Steps(
                Step("LOG", BaseCommand.DIALOG_ID_KEY, "first step"),
                Step("LOG", BaseCommand.DIALOG_ID_KEY, "second step"),
                Step("LOG", BaseCommand.DIALOG_ID_KEY, "third step")), completedChains.Add);

            // Three commands are built before Start and none are left after it, since each one
            // runs in turn.
            Assert.Equal(3, chain.Length());
            chain.Start();

            // Only lines ending in " step" are compared, which leaves out whatever else the run
            // logs.
            Assert.Equal(new[] { "first step", "second step", "third step" }, logLines.Where(l => l.EndsWith(" step")));
            Assert.Equal(0, chain.Length());
            Assert.Same(chain, Assert.Single(completedChains));
        }

        [Fact]
        public void ACommandThatFails_StopsTheChain_TheCommandsAfterItNeverRun()
        {
            // Run without the player (a quest completed for them): the managing command has no buildings to manage.
            AutoCommandChain chain = AutoCommandChain.Run(Steps(
                Step("LOG", BaseCommand.DIALOG_ID_KEY, "before"),
                Step("BASE_MANAGE_BUILDING"),
                Step("LOG", BaseCommand.DIALOG_ID_KEY, "after")), completedChains.Add);

            // The managing command logs this and fails, and the chain stops there.
            Assert.Contains(logLines, l => l.Contains("Missing building ids"));
            // The failed command is gone and "before" has run; the "after" LOG command is still
            // waiting, unrun.
            BaseCommand waiting = Assert.Single(chain.Commands);
            Assert.IsType<LogCommand>(waiting);
            Assert.Empty(completedChains);
        }

        [Fact]
        public void AnUnknownCommand_IsLeftOut_AndTheOthersRun()
        {
            CommandChain chain = new CommandChain(null, null, Steps(
                Step("LOG", BaseCommand.DIALOG_ID_KEY, "one step"),
                Step("NO_SUCH_COMMAND"),
                Step("LOG", BaseCommand.DIALOG_ID_KEY, "two step")), completedChains.Add);

            // NO_SUCH_COMMAND is dropped when the chain is built, so only the two LOG commands
            // count.
            Assert.Equal(2, chain.Length());
            chain.Start();

            Assert.Equal(new[] { "one step", "two step" }, logLines.Where(l => l.EndsWith(" step")));
            Assert.Single(completedChains);
        }
    }
}
