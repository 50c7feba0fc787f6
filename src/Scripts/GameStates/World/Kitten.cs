using Core;
using Core.AssetManager;
using Kitty.AI;
using Kitty.Characters;
using Kitty.DataModel;
using Kitty.GameStates.World.Actions;
using Kitty.Managers;
using System;
using UnityEngine;

namespace Kitty.GameStates.World
{
    /// <summary>
    /// Kitten character.
    /// </summary>
    [RequireComponent(typeof(Kitty.AI.AINavAgent))]
    public class Kitten : BaseCharacter
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Kitten>();


        /// <summary>
        /// Animator trigger parameter that will play the overlay animation which indicates a Kitten is ready to collect.
        /// </summary>
        public const string ANIM_TRIGGER_READY_TO_COLLECT = "Trigger_ReadyToCollect";

        /// <summary>
        /// Animator trigger parameter that will play the overlay animation which indicates a Kitten has been collected.
        /// </summary>
        public const string ANIM_TRIGGER_COLLECTED = "Trigger_Collected";

        /// <summary>
        /// Animation name for idling.
        /// </summary>
        public const string ANIM_IDLE = "idle";

        /// <summary>
        /// Animation name for walking.
        /// </summary>
        public const string ANIM_WALK = "walk";

        private AINavAgent aiNavAgent;

        protected BaseKittenModel kittenModel;

        private KittenStateMachine stateMachine;

        #region Unity LifeCycle

        public void Start()
        {
            this.name = "Kitten";
        }
        #endregion

        /// <summary>
        /// Initializes the kitten. Must be called immediately after the game object is instantiated. The game object is not guaranteed to be initialized.
        /// </summary>
        public void Init(BaseKittenModel kittenModel)
        {
            // A non-null load proxy means Init already ran and its load is still pending; a second
            // call is ignored so the model, state machine and nav agent are not swapped out
            // mid-load.
            if (characterPrefabLoadProxy != null)
            {
                logger.Warn("Load is already in progress for " + kittenModel.KittenId);
                return;
            }

            // Stored before the CharacterDef check because that property resolves the definition
            // through this model's KittenId.
            this.kittenModel = kittenModel;

            //character definition shouldn't be null.
            if (CharacterDef == null)
                throw new NullReferenceException(string.Format("Character def is null for {0}.", kittenModel.KittenId));

            // Created before Load so that OnCharacterLoaded has a state machine to switch into the
            // spawn action.
            stateMachine = new KittenStateMachine(this);

            trackingNode = transform;

            aiNavAgent = GetComponent<AINavAgent>();
            aiNavAgent.Init();

            // Setup completes in OnCharacterLoaded, not here; the character prefab is not
            // guaranteed to exist when Init returns.
            Load();
        }

        public override void Dispose()
        {
            base.Dispose();

            if (aiNavAgent != null)
            {
                aiNavAgent.Dispose();
                aiNavAgent = null;
            }

            if (stateMachine != null)
            {
                stateMachine.Dispose();
                stateMachine = null;
            }
        }

        /// <summary>
        /// The spawn action is entered before LoadedCallback fires, so listeners always see a
        /// kitten that is already spawning.
        /// </summary>
        protected override void OnCharacterLoaded(AssetLoadProxy assetLoadProxy)
        {
            base.OnCharacterLoaded(assetLoadProxy);

            // Initialize state machine to Spawn.
            stateMachine.ChangeState(new KittenSpawnAction(), null, true);
            if (LoadedCallback != null)
                LoadedCallback(CharacterDef.Id);
        }

        public void PlayAnimation(string animationName)
        {
            if (!HasAnimation(animationName))
                return;

            animator.Play(animationName);
        }

        public void SetAnimatorTriggerParameter(string parameter)
        {
            //Force Register before checking trigger parameter exists.
            Animator.Update(0);
            if (AnimationUtils.HasTriggerParameter(Animator, parameter))
            {
                Animator.SetTrigger(parameter);
                // A second zero-time update applies the trigger at once instead of on the next
                // animator tick.
                Animator.Update(0);
            }
        }

        public bool HasAnimation(string animationName)
        {
            // Only layer 0 is searched, so states on other layers report false and PlayAnimation
            // skips them.
            return Animator != null && Animator.HasState(0, Animator.StringToHash(animationName));
        }

        public Bounds GetBounds()
        {
            // With no renderers this returns a zero-size box at the origin, never null.
            Bounds new_bounds = new Bounds();
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            if (renderers.Length > 0)
            {
                // Seeded from the first renderer rather than the default box so the origin is not
                // pulled in; renderers spanning x 10..12 give bounds 10..12, not 0..12.
                new_bounds = renderers[0].bounds;
                for (int i = 1; i < renderers.Length; i++)
                {
                    Renderer r = renderers[i];
                    new_bounds.Encapsulate(r.bounds);
                }
            }
            return new_bounds;
        }

        #region IKittenClickableItem

        /// <summary>
        /// Gets the game action to execute when this kitten is clicked.
        /// </summary>
        /// <returns>The clicked game action.</returns>
        public virtual BaseManageKittenGameAction GetClickedGameAction()
        {
            return new ManageKittenDescriptionAction(this);
        }

        #endregion

        #region Properties

        public Animator EyesAnimator
        {
            get { return eyesAnimator; }
        }

        public KittenStateMachine StateMachine
        {
            get { return stateMachine; }
        }

        public override CharacterDef CharacterDef
        {
            // Null until Init sets the model; the definition is looked up again on every read.
            get { return kittenModel != null ? CharacterManager.GetDef(kittenModel.KittenId) : null; }
        }

        public KittenBonusDef BonusDef
        {
            get
            {
                // Throws when CharacterDef is null, so this must not be read before Init.
                string bonusDefId = CharacterDef.BonusDefId;
                return string.IsNullOrEmpty(bonusDefId) ? null : KittenBonusManager.GetBonusDef(bonusDefId);
            }
        }

        public BaseKittenModel KittenModel
        {
            get { return kittenModel; }
        }

        public AINavAgent AINavAgent
        {
            get { return aiNavAgent; }
        }

        #endregion


    }
}
