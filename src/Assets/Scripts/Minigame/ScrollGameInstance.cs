using gs.util;
using System;
using UnityEngine;
using Core;
using Kitty.Tracking;
using System.Linq;
using Core.Util;

namespace Kitty.ScrollGame
{
    /// <summary>
    /// Owns one running game: data, views, driver, physics, tools and input. Pausing is counted,
    /// not toggled.
    /// </summary>
    public class ScrollGameInstance : IDisposable
    {
        private const string kGameFtueVideoPlayedKey = "ftue-video-played";

        public string GameId { get; private set; }

        private IScrollGameAction scrollGameAction;
        /// <summary>
        /// Number of outstanding pauses. Update runs only at zero, so every Pause needs a matching
        /// Resume.
        /// </summary>
        private int pausedCounter;

        // the data for the game (check data and game models)
        private SGData gameData;
        public SGData GameData { get { return gameData; } }

        private SGView2D view2D;
        public SGView2D View2D { get { return view2D; } }

        private SGView3D view3D;
        public SGView3D View3D { get { return view3D; } }

        // logic for driving scolling
        SGDriver driver;
        public SGDriver Driver { get { return driver; } }

        SGPhysics physics;
        public SGPhysics Physics { get { return physics; } }

        // input devices
        SGInteractor[] interactors;
        // the tools we have to catch fish and other objects
        SGToolController[] toolControllers;

        public ScrollGameInstance(string gameId, IScrollGameAction scrollGameAction)
        {
            GameId = gameId;

            this.scrollGameAction = scrollGameAction;
        }

        public void AddData(SGData loadedData)
        {
            gameData = loadedData;
        }

        public void AddView2D(SGView2D loadedView2D)
        {
            view2D = loadedView2D;
        }

        public void AddView3D(SGView3D loadedView3D)
        {
            view3D = loadedView3D;
        }

        public void AddDriver(SGDriver driver)
        {
            this.driver = driver;
        }

        /// <summary>
        /// AddData, AddView2D, AddView3D and AddDriver must be called first. Data is initialised
        /// before the views because the views read its chunks.
        /// </summary>
        public void Init()
        {
            // start game paused until something calls Resume
            pausedCounter = 1;

            // setup data
            gameData.Init();

            // setup 3D elements first (setup camera)
            view3D.Init(gameData, view2D);
            view3D.GameCamera.enabled = true;

            // then the UI
            view2D.Init(gameData);

            // now adjust camera based off UI bounds (since it could have changed)
            NGUITools.SetCameraViewportToWidgetBounds(view2D.GameView, view3D.GameCamera);

            // ensure all starting chunk objects have markers
            view3D.GetAllCatchableViews(false)
                .Where(x => !string.IsNullOrEmpty(x.CatchableVO.ItemId))
                .ForEach(x => view2D.CreateChunkObjectMarker(x, view3D.GameCamera, x.CatchableVO));

            // create our driving logic
            driver.Init(this);

            // start physics
            physics = new SGPhysics();
            // Physics needs the camera, so it must come after the 3D view is set up.
            physics.Init(view3D.GameCamera);

            // setup the tools            
            SGToolDef[] toolDefs = gameData.GameDef.ToolDefs;
            // One view is created per tool def. The loop below indexes defs by view index, so
            // there must never be more views than defs.
            view2D.CreateToolViews(toolDefs.Length);
            SGToolView[] toolViews = view2D.ToolViews;

            // use tool defs and UI elements to setup controllers
            toolControllers = new SGToolController[toolViews.Length];
            for (int i = 0; i < toolViews.Length; i++)
            {
                toolControllers[i] = new SGToolController();
                toolControllers[i].Init(this, toolDefs[i], toolViews[i]);
            }

            // setup non-UI inputs
            SetToolsEnabled(true);
            // The back button closes right away without the end popup. Dispose must remove this
            // handler.
            InputManager.Instance.BackButtonPressed += OnBackButtonPressed;

            // if we have an FTUE video play it now since we're paused
            TryShowFTUEVideo(view2D.FtueVideoId, false);

            // get all the interactors in the scene and initialize them
            interactors = view2D.Interactors;
            foreach (SGInteractor interactor in interactors)
            {
                interactor.Init(OnInteraction);
            }

            // Ticks every frame but returns early while paused. Init leaves the counter at 1, and
            // the start popup's Resume brings it to 0.
            MonoBehaviourProxy.Instance.UpdateEvent += Update;

            // show the start window. when we resume the game is publicly available
            view2D.TryShowStartPopup(Resume);          
        }

        public void Resume()
        {
            // Clamped at zero, so a Resume without a matching Pause cannot make a later Pause
            // leave the game running. From 0, Resume stays at 0 and the next Pause gives 1.
            pausedCounter = Mathf.Max(0, pausedCounter = pausedCounter - 1);
        }

        public void Pause()
        {
            ++pausedCounter;
            // Drags stop only on the change from running to paused, not on nested pauses.
            if (pausedCounter == 1)
            {
                StopDraggingTools();
            }
        }

        public void SetToolsEnabled(bool enabled)
        {
            toolControllers.ForEach(x =>
                {
                    x.Enabled = enabled;
                    x.UpdateToolState();
                });
        }

        public void StopDraggingTools()
        {
            toolControllers.ForEach(x => x.StopDragging());
        }

        private void Update()
        {
            if (pausedCounter != 0)
                return;

            float dt = Time.deltaTime;

            // update driver
            if(driver != null)
                driver.Update(dt);

            if (toolControllers != null)
                toolControllers.ForEach(x => x.Update(dt));
        }

        public void Close()
        {
            scrollGameAction.CloseGame();
        }

        /// <summary>
        /// Unhooks the frame tick and input first, then anything that can raise events, then the
        /// driver, views and UI, and the data last. Each step is null-checked, so a game whose Init
        /// ran only partly can still be disposed.
        /// </summary>
        public void Dispose()
        {
            // stop ticking this
           MonoBehaviourProxy.Instance.UpdateEvent -= Update;

            // remove non-UI listeners immediately
            InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;

            // first clean up anything that could send events
            if (toolControllers != null)
            {
                foreach (SGToolController toolController in toolControllers)
                {
                    toolController.Dispose();
                }
                toolControllers = null;
            }

            if (interactors != null)
            {
                foreach (SGInteractor interactor in interactors)
                {
                    interactor.Dispose();
                }
                interactors = null;
            }

            if (physics != null)
            {
                physics.Dispose();
                physics = null;
            }

            if (driver != null)
            {
                driver.Dispose();
                driver = null;
            }

            // then we can clean up data/where events are set to, etc.
            if (view3D != null)
            {
                view3D.Dispose();
                view3D = null;
            }

            // clean up UI last
            if (view2D != null)
            {
                view2D.Dispose();
                view2D = null;
            }

            // finally clean up the data
            if (gameData != null)
            {
                gameData.Dispose();
                gameData = null;
            }
        }

        private void OnInteraction(SGInteractor interactor)
        {
            SGInteractionType interactionType = interactor.InteractionType;
            switch (interactionType)
            {
                case SGInteractionType.Close:
                    Pause();
                    // With no distance travelled the end popup is skipped and the game closes at
                    // once.
                    if (GameData.GameModel.Distance > 0.0f) {
                        view2D.TryShowEndPopup(Close, GameData.GameModel.NumCatches);
                    } else {
                        Close();
                    }
                    break;
                case SGInteractionType.Pause:
                    Pause();
                    break;
                case SGInteractionType.OpenFTUEVideo:
                    // A non-empty interactor argument overrides the view's default video.
                    string videoId = !string.IsNullOrEmpty(interactor.StringArg) ? interactor.StringArg : view2D.FtueVideoId;
                    TryShowFTUEVideo(videoId, true);
                    break;
                case SGInteractionType.OpenHowToPlay:
                    // pause while we're showing how to play
                    Pause();
                    view2D.ShowHowToPlay(Resume);
                    break;
                case SGInteractionType.ChangeState:
                    scrollGameAction.ChangeAction(interactor.StringArg);
                    break;
                case SGInteractionType.OpenToolStore:
                    // An empty StringArg opens nothing.
                    if(!string.IsNullOrEmpty(interactor.StringArg))
                    {
                        Kitty.GameStates.World.WorldUI.Instance.ShowFishingShopMenu(interactor.StringArg, 
                            delegate {
                                toolControllers.ForEach(x =>
                                    {
                                        x.UpdateToolState();
                                    });

                                Resume();
                            });
                    }
                    break;
            }
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            scrollGameAction.CloseGame();
        }

        /// <summary>
        /// True only if this video id has never been tracked as played.
        /// </summary>
        protected bool ShowFTUEOnStart(string videoId)
        {
            return ActionTracker.GetTrackCount(ActionTracker.ConstructPath(kGameFtueVideoPlayedKey, videoId)) == 0;
        }

        private void TryShowFTUEVideo(string videoId, bool force = true)
        {
            // if we don't have a videoId or we're not forcing and the game has been played through then bail early
            if (string.IsNullOrEmpty(videoId))
                return;

            // The start call (not forced) shows the video only the first time; the button call
            // (forced) always shows it. Play is tracked only when the view actually showed the
            // video.
            if (!force && !ShowFTUEOnStart(videoId))
                return;

            // show the video screen if we have one
            if (view2D.TryShowFTUEVideo(videoId))
            {
                ActionTracker.Track(ActionTracker.ConstructPath(kGameFtueVideoPlayedKey, videoId), 1, true);
            }
        }
    }
}
