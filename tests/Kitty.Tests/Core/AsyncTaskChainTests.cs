/*
 * Checks that an AsyncTaskChain starts its tasks one at a time in order, moving to the next only
 * when the current one completes, and that the first error ends it. StepTask logs its start and
 * ends only when the test calls Finish or Fail. The chain's own completed and error events write
 * to the same log, so each test can compare the exact order of events.
 */
using System.Collections.Generic;
using Core.AsyncTasks;
using Xunit;

namespace Kitty.Tests.Core
{
    [Collection("Engine")]
    public class AsyncTaskChainTests
    {
        // A task that says when it starts and ends only when the test says so.
        private class StepTask : AsyncTask
        {
            private readonly string name;
            private readonly List<string> log;

            public StepTask(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
            }

            public override void StartTask()
            {
                log.Add("start " + name);
            }

            public void Finish()
            {
                log.Add("end " + name);
                Complete();
            }

            public void Fail(AsyncTaskError error)
            {
                log.Add("fail " + name);
                // The error is set before Error() so the chain can take it as its own; the test
                // expects its code 7 on the chain.
                AsyncTaskError = error;
                Error();
            }
        }

        private readonly List<string> log = new List<string>();

        /// <summary>
        /// Each chain made here logs its completion or failure into the shared log.
        /// </summary>
        private AsyncTaskChain Chain(params IAsyncTask[] tasks)
        {
            AsyncTaskChain chain = new AsyncTaskChain(tasks);
            chain.TaskCompleted += task => log.Add("chain completed");
            chain.TaskError += task => log.Add("chain failed");
            return chain;
        }

        [Fact]
        public void TheTasksRunOneAfterAnother_InTheirOrder()
        {
            StepTask first = new StepTask("first", log);
            StepTask second = new StepTask("second", log);
            StepTask third = new StepTask("third", log);
            // The AutoCompleteTask logs nothing and completes as soon as it starts, so after
            // second.Finish the chain goes straight on to third.
            AsyncTaskChain chain = Chain(first, second, new AutoCompleteTask(), third);

            chain.StartTask();
            // Only the first task has started; the others wait for it to complete.
            Assert.Equal(new[] { "start first" }, log);
            Assert.True(chain.IsRunning);

            first.Finish();
            second.Finish();
            third.Finish();

            Assert.Equal(new[]
            {
                "start first", "end first", "start second", "end second", "start third", "end third", "chain completed"
            }, log);
            Assert.False(chain.IsRunning);
            Assert.Null(chain.AsyncTaskError);
        }

        [Fact]
        public void AnError_StopsTheChain_AndIsTheChainsError()
        {
            StepTask first = new StepTask("first", log);
            StepTask second = new StepTask("second", log);
            StepTask third = new StepTask("third", log);
            AsyncTaskChain chain = Chain(first, second, third);

            chain.StartTask();
            first.Finish();
            second.Fail(new AsyncTaskError("no connection", 7));

            // third never starts, because the chain stops at second's failure.
            Assert.Equal(new[] { "start first", "end first", "start second", "fail second", "chain failed" }, log);
            Assert.False(chain.IsRunning);
            Assert.Same(second, chain.FirstFailedTask);
            Assert.Equal(7, chain.AsyncTaskError.ErrorCode);

            // A task that fails at once stops the chain as well; one made with a message only has the unknown code.
            log.Clear();
            // The auto-failing first task stops the chain before third starts, so the only entry
            // logged is the chain's failure.
            AsyncTaskChain other = Chain(new AutoErrorTask(new AsyncTaskError("broken")), third);
            other.StartTask();

            Assert.Equal(new[] { "chain failed" }, log);
            Assert.Equal(eAsyncTaskErrorType.ASYNC_TASK_ERROR_UNKNOWN, other.AsyncTaskError.ErrorCode);
        }
    }
}
