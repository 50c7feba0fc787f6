/*
 * Tests a stack-based state machine through LoggingState, which appends "name.call" entries to the
 * test's shared Log list. Each test pushes states, clears the log after setup, acts on the
 * machine, and compares the exact sequence of lifecycle calls. The test class is also the
 * machine's owner, which is how the states reach the log. Host is reset when each test instance is
 * built and again on Dispose, so frame updates driven by Host.Frame start fresh for every test.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine.StandIn;
using Xunit;

namespace Kitty.Tests.World
{
    // A state that writes what the machine does to it in the test's log.
    public class LoggingState : State<StateMachineTests>
    {
        private readonly string name;
        /// <summary>
        /// This is the value HandleBackButton returns, so a test decides whether this state
        /// consumes the back button.
        /// </summary>
        private readonly bool usesBackButton;

        public LoggingState(string name, bool usesBackButton = false)
        {
            this.name = name;
            this.usesBackButton = usesBackButton;
        }

        private void Log(string what)
        {
            // Owner is the test instance passed to the machine's constructor, so all states write
            // into one list and their calls interleave in true order.
            Owner.Log.Add(name + "." + what);
        }

        public override void OnEnter() { Log("OnEnter"); }

        public override void OnExit() { Log("OnExit"); }

        /// <summary>
        /// The base is called first; LoggingState never sets IsSuspended itself, so the tests'
        /// IsSuspended checks rely on the base bookkeeping.
        /// </summary>
        public override void Suspend() { base.Suspend(); Log("Suspend"); }

        public override void Resume() { base.Resume(); Log("Resume"); }

        public override void Dispose() { Log("Dispose"); }

        public override void Update(float elapsed) { Log("Update"); }

        public override void OnStateMachineEvent(string e, PropertyContainer propertyContainer)
        {
            // The container must hold an int "n"; the test passes n = 1, which logs "Edit.Event
            // rotate_placeable_event 1".
            Log("Event " + e + " " + propertyContainer.Get<int>("n"));
        }

        public override bool HandleBackButton()
        {
            Log("Back");
            return usesBackButton;
        }
    }

    // The stack of states the world and visit states run their actions in (ActionStateMachine's base).
    [Collection("Engine")]
    public class StateMachineTests : IDisposable
    {
        public readonly List<string> Log = new List<string>();
        private readonly StateMachine<StateMachineTests> machine;

        public StateMachineTests()
        {
            Host.Reset();
            machine = new StateMachine<StateMachineTests>(this);
        }

        public void Dispose()
        {
            machine.Dispose();
            Host.Reset();
        }

        [Fact]
        public void PushSuspendsTheCurrentStateAndPopResumesIt()
        {
            LoggingState idle = new LoggingState("Idle");
            LoggingState edit = new LoggingState("Edit");
            machine.PushState(idle);
            machine.PushState(edit, new PropertyContainer("placeableId", "house-1"));

            Assert.Same(edit, machine.CurrentState);
            Assert.True(idle.IsSuspended);
            Assert.Equal("house-1", edit.OptStateData<string>("placeableId", null));

            machine.PopState();

            Assert.Same(idle, machine.CurrentState);
            Assert.False(idle.IsSuspended);
            Assert.Equal(typeof(LoggingState), machine.LastStateType);
            // Idle is suspended before Edit enters. On pop, Edit exits and is disposed before Idle
            // resumes.
            Assert.Equal(new[] { "Idle.OnEnter", "Idle.Suspend", "Edit.OnEnter", "Edit.OnExit", "Edit.Dispose", "Idle.Resume" }, Log);
        }

        [Fact]
        public void ACompletedStateLeavesTheStackOnceAndTheOneBelowResumes()
        {
            LoggingState idle = new LoggingState("Idle");
            LoggingState menu = new LoggingState("Menu");
            int completions = 0;
            menu.OnComplete += state => completions++;
            machine.PushState(idle);
            machine.PushState(menu);
            // Setup calls are cleared so the assertions cover only what Complete triggers.
            Log.Clear();

            menu.Complete();
            // A second Complete must be ignored: the counter stays at 1 and the stack drops only
            // once, from 2 to 1.
            menu.Complete();

            Assert.Equal(1, completions);
            Assert.True(menu.IsCompleted);
            Assert.Same(idle, machine.CurrentState);
            Assert.Equal(1, machine.StateCount);
            Assert.Equal(new[] { "Menu.OnExit", "Menu.Dispose", "Idle.Resume" }, Log);
        }

        [Fact]
        public void ChangeReplacesTheTopStateOrClearsTheStack()
        {
            LoggingState idle = new LoggingState("Idle");
            machine.PushState(idle);
            machine.PushState(new LoggingState("Move"));
            Log.Clear();

            // With false, only the top is swapped: Move leaves, Rotate enters, Idle stays
            // suspended and the count stays 2.
            machine.ChangeState(new LoggingState("Rotate"), null, false);

            Assert.Equal(2, machine.StateCount);
            Assert.True(idle.IsSuspended);
            Assert.Equal(new[] { "Move.OnExit", "Move.Dispose", "Rotate.OnEnter" }, Log);
            Log.Clear();

            // With true, every state is exited and disposed top-down (Rotate, then Idle) before
            // Intro enters alone.
            machine.ChangeState(new LoggingState("Intro"), null, true);

            Assert.Equal(1, machine.StateCount);
            Assert.Equal(new[] { "Rotate.OnExit", "Rotate.Dispose", "Idle.OnExit", "Idle.Dispose", "Intro.OnEnter" }, Log);
        }

        [Fact]
        public void EventsBackButtonAndFrameUpdatesReachOnlyTheCurrentState()
        {
            machine.PushState(new LoggingState("Idle", true));
            machine.PushState(new LoggingState("Edit"));
            Log.Clear();

            machine.DispatchEvent("rotate_placeable_event", new PropertyContainer("n", 1));
            bool used = machine.HandleBackButton();
            Host.Frame(0.1f);

            // Edit was built with the default false, so back is reported unused even though Idle
            // below would accept it; only after the pop does Idle answer true.
            Assert.False(used);
            Assert.Equal(new[] { "Edit.Event rotate_placeable_event 1", "Edit.Back", "Edit.Update" }, Log);

            machine.PopState();
            Log.Clear();
            Assert.True(machine.HandleBackButton());
            Assert.Equal(new[] { "Idle.Back" }, Log);
        }

        [Fact]
        public void DisposeExitsEveryStateAndStopsTheFrameUpdates()
        {
            machine.PushState(new LoggingState("Idle"));
            machine.PushState(new LoggingState("Edit"));
            Log.Clear();

            machine.Dispose();
            // After Dispose, a frame logs no Update, and pushing Late leaves CurrentState null and
            // logs nothing.
            Host.Frame(0.1f);
            machine.PushState(new LoggingState("Late"));

            Assert.Null(machine.CurrentState);
            Assert.Equal(new[] { "Edit.OnExit", "Edit.Dispose", "Idle.OnExit", "Idle.Dispose" }, Log);
        }
    }
}
