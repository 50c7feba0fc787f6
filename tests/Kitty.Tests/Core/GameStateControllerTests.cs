/*
 * Drives a GameStateController over a small state definition, which is written into a fresh
 * temporary Resources folder with an asset manifest and one view prefab per state. The test
 * states, their container and the controller subclass all append to the static Log, so a test can
 * compare the exact order of lifecycle calls and state machine events. StartController builds the
 * controller as a boot scene would. The tests then check the default state on Awake, a declared
 * transition, a refused undeclared one, and how state data is checked against the expected
 * parameters. Errors and exceptions logged through the host are kept apart, in errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Kitty.Tests.Core
{
    // The container of every test state: its view is a prefab in the test's Resources.
    public class GameStateTestContainer : BaseGameStateContainer
    {
        public override void Dispose()
        {
            // Logs the name of the container's object, such as "ViewA(Clone).Dispose", which the
            // first test expects when A is left.
            GameStateControllerTests.Log.Add(name + ".Dispose");
        }
    }

    /// <summary>
    /// Each state logs its call and then runs the base lifecycle, so the controller's own work
    /// still happens.
    /// </summary>
    public class GameStateTestStateA : GameState<GameStateTestContainer>
    {
        public override void OnInit()
        {
            GameStateControllerTests.Log.Add("A.OnInit");
            base.OnInit();
        }

        public override void OnEnter()
        {
            GameStateControllerTests.Log.Add("A.OnEnter");
            base.OnEnter();
        }

        public override void OnExit()
        {
            GameStateControllerTests.Log.Add("A.OnExit");
            base.OnExit();
        }
    }

    public class GameStateTestStateB : GameState<GameStateTestContainer>
    {
        public override void OnInit()
        {
            GameStateControllerTests.Log.Add("B.OnInit");
            base.OnInit();
        }

        public override void OnEnter()
        {
            GameStateControllerTests.Log.Add("B.OnEnter");
            base.OnEnter();
        }

        public override void OnExit()
        {
            GameStateControllerTests.Log.Add("B.OnExit");
            base.OnExit();
        }
    }

    /// <summary>
    /// C logs only OnInit; the refused-change test expects the log to stay empty when C is asked
    /// for.
    /// </summary>
    public class GameStateTestStateC : GameState<GameStateTestContainer>
    {
        public override void OnInit()
        {
            GameStateControllerTests.Log.Add("C.OnInit");
            base.OnInit();
        }
    }

    // Records the state machine events the controller handles.
    public class GameStateTestController : GameStateController
    {
        /// <summary>
        /// Logs the event name before the base handling; these are the state_ and transition_
        /// entries in Log.
        /// </summary>
        public override void OnStateMachineEvent(string e, PropertyContainer data)
        {
            GameStateControllerTests.Log.Add(e);
            base.OnStateMachineEvent(e, data);
        }
    }

    [Collection("Engine")]
    public class GameStateControllerTests : IDisposable
    {
        /// <summary>
        /// Static because the states are named in the definition by class and assembly rather than
        /// handed in, so they cannot be given a list; the constructor clears it for each test.
        /// </summary>
        public static readonly List<string> Log = new List<string>();

        // A -> B, B -> A; nothing leads to C. A has an optional "name", B requires an integer "level".
        private const string DEFINITION = @"{""type"": ""Core.GameStateControllerDef"", ""fields"": {
            ""DefaultState"": ""A"",
            ""AvailableTransitionClassNames"": [""DefaultGameStateTransition""],
            ""GameStateDefs"": [
                {""Name"": ""A"", ""StateClassName"": ""Kitty.Tests.Core.GameStateTestStateA, Kitty.Tests"", ""AssetKey"": ""ViewA"", ""AnchorPath"": ""UI Root"",
                 ""Transitions"": [{""StateName"": ""B"", ""ClassName"": ""DefaultGameStateTransition""}],
                 ""ExpectedParameters"": [{""Key"": ""name"", ""Type"": ""String"", ""Required"": false, ""DefaultValue"": ""home""}]},
                {""Name"": ""B"", ""StateClassName"": ""Kitty.Tests.Core.GameStateTestStateB, Kitty.Tests"", ""AssetKey"": ""ViewB"", ""AnchorPath"": ""UI Root"",
                 ""Transitions"": [{""StateName"": ""A"", ""ClassName"": ""DefaultGameStateTransition""}],
                 ""ExpectedParameters"": [{""Key"": ""level"", ""Type"": ""Integer"", ""Required"": true}]},
                {""Name"": ""C"", ""StateClassName"": ""Kitty.Tests.Core.GameStateTestStateC, Kitty.Tests"", ""AssetKey"": ""ViewC"", ""AnchorPath"": ""UI Root""}
            ]}}";

        /// <summary>
        /// Maps each state's AssetKey to a path under Resources; Write puts each prefab at that
        /// path with the .prefab extension.
        /// </summary>
        private const string MANIFEST = @"{""Game"": {""Assets"": {
            ""ViewA"": {""Path"": ""Views/ViewA"", ""IsResource"": true},
            ""ViewB"": {""Path"": ""Views/ViewB"", ""IsResource"": true},
            ""ViewC"": {""Path"": ""Views/ViewC"", ""IsResource"": true}}}}";

        private readonly string resources;
        private readonly string oldResourcesRoot;
        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// Set by StartController; ContainersUnderUIRoot looks through its children.
        /// </summary>
        private GameObject uiRoot;

        public GameStateControllerTests()
        {
            Log.Clear();
            Host.Reset();
            oldResourcesRoot = Host.ResourcesRoot;
            // A new folder for each test instance, so tests never read each other's files; Dispose
            // deletes it and puts back the old ResourcesRoot.
            resources = Path.Combine(Path.GetTempPath(), "kitty-states-" + Guid.NewGuid().ToString("N"));
            Write("States/Definition.asset", DEFINITION);
            Write("Manifest/AssetManifest.json", MANIFEST);
            foreach (string view in new[] { "ViewA", "ViewB", "ViewC" })
            {
                // Each view is a prefab holding just the test container, so every state's loaded
                // view is a GameStateTestContainer.
                Write("Views/" + view + ".prefab", "{\"components\": [{\"type\": \"Kitty.Tests.Core.GameStateTestContainer\"}]}");
            }
            Host.ResourcesRoot = resources;
            Host.LogWritten += OnLog;
        }

        public void Dispose()
        {
            Host.LogWritten -= OnLog;
            Host.Reset();
            Host.ResourcesRoot = oldResourcesRoot;
            Directory.Delete(resources, true);
        }

        private void OnLog(LogType type, string text)
        {
            // Only errors and exceptions are kept; plain log lines are ignored.
            if (type == LogType.Error || type == LogType.Exception)
            {
                errors.Add(text);
            }
        }

        private void Write(string path, string text)
        {
            string file = Path.Combine(resources, path);
            // Creates subfolders such as States and Views as needed.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        // As the game's boot scene has it: a "UI Root" for the containers, and the controller with its definition
        // (read through Resources) set in its serialized field before its Awake.
        private GameStateController StartController()
        {
            uiRoot = new GameObject("UI Root");
            GameStateControllerDef definition = Resources.Load<GameStateControllerDef>("States/Definition");
            // Fails at once if the definition written by the constructor does not load as valid.
            Assert.True(definition.IsValid);

            GameObject go = new GameObject("GameStateController");
            // The object is inactive while the component is added, so its Awake waits until the
            // private definition field is set by reflection; SetActive(true) then runs Awake,
            // which starts the default state.
            go.SetActive(false);
            GameStateController controller = go.AddComponent<GameStateTestController>();
            typeof(GameStateController)
                .GetField("gameStateControllerDefinition", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(controller, definition);
            go.SetActive(true);
            return controller;
        }

        private int ContainersUnderUIRoot(string viewName)
        {
            int count = 0;
            foreach (Transform child in uiRoot.transform)
            {
                // Clones are named after their prefab, such as ViewA(Clone), so a prefix match is
                // used; the component check skips other children.
                if (child.name.StartsWith(viewName, StringComparison.Ordinal) && child.GetComponent<GameStateTestContainer>() != null)
                {
                    count++;
                }
            }
            return count;
        }

        [Fact]
        public void TheDefaultStateStartsOnAwake_AndADeclaredTransitionRunsTheStatesLifecycleInOrder()
        {
            GameStateController controller = StartController();

            Assert.IsType<GameStateTestStateA>(controller.CurrentState);
            // The default state is entered during Awake, before any frame runs.
            Assert.Equal(new[] { "A.OnInit", "state_initialized", "state_loaded", "A.OnEnter" }, Log);
            Assert.Equal(1, ContainersUnderUIRoot("ViewA"));

            Log.Clear();
            // level is B's required integer, so this change passes the parameter check.
            controller.ChangeState("B", new PropertyContainer("level", 3));
            Host.Frame(0.1f);

            Assert.IsType<GameStateTestStateB>(controller.CurrentState);
            Assert.Equal("A", controller.LastStateName);
            // A is left only after B has been initialized: A.OnExit and the disposal of A's
            // container fall between state_initialized and state_loaded, and B.OnEnter comes last.
            Assert.Equal(new[]
            {
                "transition_initialized", "transition_loaded",
                "B.OnInit", "state_initialized", "A.OnExit", "ViewA(Clone).Dispose", "state_loaded",
                "transition_complete", "B.OnEnter"
            }, Log);
            Assert.Equal(0, ContainersUnderUIRoot("ViewA"));
            Assert.Equal(1, ContainersUnderUIRoot("ViewB"));
            Assert.Empty(errors);
        }

        [Fact]
        public void AChangeWithNoTransition_IsRefused_AndTheCurrentStateStays()
        {
            GameStateController controller = StartController();
            controller.ChangeState("B", new PropertyContainer("level", 3));
            BaseGameState stateB = controller.CurrentState;
            Log.Clear();

            // C is defined, but no transition leads there from B.
            controller.ChangeState("C");
            Host.Frame(0.1f);

            Assert.Same(stateB, controller.CurrentState);
            // A refused change runs no lifecycle call and raises no state machine event.
            Assert.Empty(Log);
            Assert.Equal(1, ContainersUnderUIRoot("ViewB"));
            Assert.Equal(0, ContainersUnderUIRoot("ViewC"));
            Assert.Contains(errors, e => e.Contains("There is no transition from B to C"));

            // The controller is not stuck: a declared transition still runs.
            controller.ChangeState("A");
            Assert.IsType<GameStateTestStateA>(controller.CurrentState);
        }

        [Fact]
        public void StateData_MustMatchTheExpectedParameters_AndOptionalOnesGetTheirDefault()
        {
            GameStateController controller = StartController();
            BaseGameState stateA = controller.CurrentState;
            // name was not given when A started on Awake, so its declared default fills it in.
            Assert.Equal("home", stateA.StateData.Get<string>("name"));

            // Both changes are refused: one lacks the required level and the other gives it as a
            // string. Each logs the same invalid-type error, hence the count of two.
            controller.ChangeState("B");
            controller.ChangeState("B", new PropertyContainer("level", "three"));

            Assert.Same(stateA, controller.CurrentState);
            Assert.Equal(2, errors.FindAll(e => e.Contains("invalid property type for key: level")).Count);

            controller.ChangeState("B", new PropertyContainer("level", 3));

            Assert.IsType<GameStateTestStateB>(controller.CurrentState);
            Assert.Equal(3, controller.CurrentState.StateData.Get<int>("level"));
        }
    }
}
