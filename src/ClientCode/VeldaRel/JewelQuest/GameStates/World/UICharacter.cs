/*
 * Loads a character model asynchronously and renders it on its own layer into a private render
 * texture, through a camera it creates next to the character. Init allocates the texture and
 * starts the load. OnCharacterLoaded instantiates and parents the model, finds a tracking node and
 * a camera node, works out the camera height, builds the camera, hooks animation-complete events
 * and applies the UI state. Afterwards SetCharacterState, PlayAnimation and the blend-tree methods
 * drive the Animator, and the first two re-aim the camera. Dispose releases the load, model,
 * camera and texture, after which Init can run again.
 */
#region

using gs;
using gs.log;
using System;
using Core;
using Core.AssetManager;
using Kitty.DataModel;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Kitty.Utils;

#endregion

namespace Kitty.GameStates.World
{
    [RequireComponent(typeof(Collider))]
    public class UICharacter : MonoBehaviour
    {
        #region Fields

        public const string UI_CAMERA_NODE_NAME = "ui_camera_jnt";
        private const string CHARACTER_STATE_NAME = "UI";

        private static gs.log.Logger logger = LoggerFactory.GetLogger<UICharacter>();

        [SerializeField]
        private GameObject platformGameObject;

        /// <summary>
        /// Non-null from Init until Dispose; while it is set, a second Init is refused.
        /// </summary>
        private Core.AssetManager.AssetLoadProxy characterPrefabLoadProxy;

        private CharacterDef characterDef;

        private GameObject characterPrefabGO;

        private Transform trackingNode;

        private Transform uiCameraNode;

        private Camera characterCamera;

        private GameObject characterCameraContainer;

        private Vector3 characterCameraPosition;

        /// <summary>
        /// The vertical part of the camera position, in the space of the tracking node's parent.
        /// OnCharacterLoaded sets it from the camera node, a collider or mesh bounds.
        /// </summary>
        private float characterCameraHeightOffset = 0f;

        private Vector3 characterCameraOffset = Vector3.zero;

        private RenderTexture characterRenderTexture;

        private Animator animator;

        public Action CharacterModelLoadedEvent;

        /// <summary>
        /// The animation whose end callback is pending. It is cleared when the animation completes
        /// or when a blend tree takes over.
        /// </summary>
        private Core.AnimationUtils.AnimationInfo currentAnimation = null;

        #endregion

        #region Public Properties

        public readonly Vector3 DEFAULT_UI_CAMERA_OFFSET = new Vector3(0f, 0f, 1.25f);

        public Vector3 CharacterCameraOffset
        {
            get { return characterCameraOffset; }
            // Any offset with z at or below 1 is replaced whole by DEFAULT_UI_CAMERA_OFFSET, so x
            // and y are dropped too: setting (0.2, 0.1, 0.5) stores (0, 0, 1.25).
            set
            {
                characterCameraOffset = value;

                if (characterCameraOffset.z <= 1)
                {
                    characterCameraOffset = DEFAULT_UI_CAMERA_OFFSET;
                }
            }
        }

        public Transform TrackingNode
        {
            get { return trackingNode; }
        }

        public Transform UICameraNode
        {
            get { return uiCameraNode; }
        }

        public RenderTexture CharacterRenderTexture
        {
            get { return characterRenderTexture; }
        }

        public GameObject CharacterPrefabGO
        {
            get { return characterPrefabGO; }
        }

        public CharacterDef CharacterDef
        {
            get { return characterDef; }
        }

        #endregion

        #region MonoBehaviour Callbacks

        public void Start()
        {
            name = "UICharacter";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Ignored with a warning while an earlier load is still held. Until the model arrives,
        /// both nodes point at this transform. The texture is 700x700 with a 16-bit depth buffer
        /// and 8x antialiasing.
        /// </summary>
        public void Init(CharacterDef characterDef)
        {
            if (characterPrefabLoadProxy != null)
            {
                logger.Warn("Load is already in progress for " + characterDef.Id);
                return;
            }

            trackingNode = transform;
            uiCameraNode = transform;
            characterRenderTexture = new RenderTexture(700, 700, 16, RenderTextureFormat.ARGB32);
            characterRenderTexture.antiAliasing = 8;
            characterRenderTexture.Create();

            this.characterDef = characterDef;

            characterPrefabLoadProxy = AssetManager.Instance.LoadAssetAsync(characterDef.PrefabId, OnCharacterLoaded,
                                                                            null, false);
        }

        /// <summary>
        /// Each resource is checked before release and its field is cleared, so repeated calls do
        /// nothing more and Init may be called again afterwards.
        /// </summary>
        public void Dispose()
        {
            if (characterPrefabLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(characterPrefabLoadProxy.LoadId);
                characterPrefabLoadProxy = null;
            }

            if (characterPrefabGO != null)
            {
                AnimatorProxy animatorProxy = characterPrefabGO.GetComponent<AnimatorProxy>();
                if (animatorProxy != null)
                {
                    animatorProxy.AnimationComplete -= OnAnimationComplete;
                }

                Destroy(characterPrefabGO);
                characterPrefabGO = null;
            }

            if (characterCameraContainer != null)
            {
                Destroy(characterCameraContainer);
                characterCameraContainer = null;
            }

            if (characterRenderTexture != null)
            {
                characterRenderTexture.Release();
                Destroy(characterRenderTexture);
                characterRenderTexture = null;
            }
        }

        /// <summary>
        /// If the prefab can't be instantiated, this logs an error and returns. The camera is then
        /// never created, so later look-at updates do nothing.
        /// </summary>
        private void OnCharacterLoaded(Core.AssetManager.AssetLoadProxy assetLoadProxy)
        {
            characterPrefabGO = null;
            AssetManager.Instance.TryInstantiate(characterDef.PrefabId, out characterPrefabGO);
            if (characterPrefabGO == null)
            {
                logger.Error("Unable to instantiate character " + characterDef.Id);
                return;
            }

            animator = characterPrefabGO.GetComponent<Animator>();

            characterPrefabGO.transform.SetParent(transform, false);
            characterPrefabGO.transform.localPosition = Vector3.zero;
            characterPrefabGO.transform.localRotation = Quaternion.identity;
            characterPrefabGO.name = characterDef.Id;

            // Matched by substring anywhere in this transform's hierarchy. Without a hip joint,
            // the character root itself is tracked.
            trackingNode = FindTransform("hip_jnt");
            if (trackingNode == null)
            {
                trackingNode = transform;
            }

            // Camera height comes from the first source found: an explicit camera node's local y,
            // else half the height of a BoxCollider on the tracking node, else the vertical centre
            // of the mesh bounds under this object's first child. For example, a collider 1.6 high
            // gives an offset of 0.8.
            uiCameraNode = FindTransform(UI_CAMERA_NODE_NAME);
            if (uiCameraNode == null)
            {
                uiCameraNode = trackingNode;

                Transform torso = transform.GetChild(0);

                BoxCollider characterCollider = TrackingNode.transform.GetComponent<BoxCollider>();
                if (characterCollider != null)
                    characterCameraHeightOffset = characterCollider.size.y / 2f;
                else
                {
                    MeshRenderer[] renderers = torso.GetComponentsInChildren<MeshRenderer>();
                    Bounds visualBounds = new Bounds();
                    foreach (MeshRenderer renderer in renderers)
                    {
                        visualBounds.Encapsulate(renderer.bounds);
                    }

                    characterCameraHeightOffset = visualBounds.center.y;
                }
            }
            else
            {
                // presume the artist knows best
                characterCameraHeightOffset = uiCameraNode.localPosition.y;
            }

            // The camera must exist before SetCharacterState below, because UpdateLookAtCamera
            // does nothing without it.
            CreateCharacterCamera();

            // lets just listen to all animation complete events from character animator
            AnimatorProxy animatorProxy = characterPrefabGO.AddComponent<AnimatorProxy>();

            // The proxy is added to the model at runtime, so completions from its Animator reach
            // OnAnimationComplete.
            animatorProxy.AnimationComplete += OnAnimationComplete;

            SetCharacterState(CHARACTER_STATE_NAME);

            if (CharacterModelLoadedEvent != null)
            {
                CharacterModelLoadedEvent();
            }
        }

        /// <summary>
        /// Walks the hierarchy with a stack, starting at this transform itself. The last child
        /// pushed is visited next, so the search goes depth-first. It returns the first node whose
        /// name contains the text rather than matching it exactly, and null when none does.
        /// </summary>
        private Transform FindTransform(string name)
        {
            Stack<Transform> bfsStack = new Stack<Transform>();
            bfsStack.Push(transform);
            while (bfsStack.Count > 0)
            {
                Transform node = bfsStack.Pop();
                if (node.name.Contains(name))
                    return node;
                else
                {
                    foreach (Transform child in node)
                        bfsStack.Push(child);
                }
            }

            return null;
        }

        public bool HasAnimation(string animationName)
        {
            return animator != null && animator.HasState(0, Animator.StringToHash(animationName));
        }

        /// <summary>
        /// Passes every State_ bool parameter to SetBoolParameters and marks only
        /// State_&lt;stateName&gt; as matching; "UI", for example, targets State_UI. When that call
        /// returns false for a non-null name, the method only warns. Otherwise the Animator is
        /// stepped by zero time so the new state poses at once, and then the camera is re-aimed. A
        /// null name matches no parameter and never warns.
        /// </summary>
        public void SetCharacterState(string stateName)
        {
            if (animator != null)
            {
                string matchingParameterName = stateName == null ? null : "State_" + stateName;
                if (
                    !Core.AnimationUtils.SetBoolParameters(animator, (p) => p.name.StartsWith("State_"),
                                                           (p) => p.name == matchingParameterName) &&
                    stateName != null)
                {
                    logger.Warn("No parameter with name {0} found on animator for character {1}",
                                matchingParameterName, characterDef.Id);
                }
                else
                {
                    animator.Update(0f);
                    UpdateLookAtCamera();
                }
            }
            else
            {
                logger.Warn("No animator found for UI character {0}", characterDef.Id);
            }
        }

        /// <summary>
        /// An unknown name plays nothing and leaves any pending callback in place, but the camera
        /// is still re-aimed. A known name restarts from time 0 on layer 0 and replaces the pending
        /// callback, which is then never called.
        /// </summary>
        public void PlayAnimation(string animationName, Action<string> animationEndCallback = null)
        {
            if (animator == null)
            {
                logger.Warn("No animator found for UI character {0}", characterDef.Id);
                return;
            }

            if (HasAnimation(animationName))
            {
                currentAnimation = new Core.AnimationUtils.AnimationInfo(animationName, animationEndCallback);

                animator.Play(animationName, 0, 0);
                animator.Update(0f);
            }

            UpdateLookAtCamera();
        }

        /// <summary>
        /// The argument is not used: whichever animation is pending gets its callback, with its own
        /// name. The field is cleared before the call, so the callback can start another animation
        /// without that one being lost.
        /// </summary>
        public void OnAnimationComplete(string animationName)
        {
            if (currentAnimation != null)
            {
                Action<string> callback = currentAnimation.AnimationEndCallback;
                string animName = currentAnimation.AnimationName;

                currentAnimation = null;
                if (callback != null)
                {
                    callback(animName);
                }
            }
        }

        /// <summary>
        /// Drops any pending end callback and plays the blend tree. It then moves the float
        /// parameter to t, either at once or tweened from its current value over smoothingDuration
        /// seconds with the given easing.
        /// </summary>
        public void Interpolate1DBlendTree(
            string blendTreeId, float t, float smoothingDuration = 0f, string blendParamId = "blend",
            LeanTweenType easingType = LeanTweenType.easeOutSine)
        {
            // grab animator
            if (animator == null)
            {
                return;
            }

            // first clear out any in-progress animation
            currentAnimation = null;

            // play blend tree
            animator.Play(blendTreeId);

            // interpolate parameter
            if (!Mathf.Approximately(smoothingDuration, 0f))
            {
                LeanTween.value(gameObject, animator.GetFloat(blendParamId), t, smoothingDuration).setOnUpdate(
                    (float v) => { animator.SetFloat(blendParamId, v); }).setEase(easingType);
            }
            else
            {
                animator.SetFloat(blendParamId, t);
            }
        }

        /// <summary>
        /// Works like the 1D version, but drives two parameters with two independent tweens of
        /// equal length.
        /// </summary>
        public void Interpolate2DBlendTree(
            string blendTreeId, float tx, float ty, float smoothingDuration = 0f, string blendParamIdX = "blendX",
            string blendParamIdY = "blendY", LeanTweenType easingType = LeanTweenType.easeOutSine)
        {
            if (animator == null)
            {
                return;
            }

            // first clear out any in-progress animation
            currentAnimation = null;

            // play blend tree
            animator.Play(blendTreeId);

            // interpolate parameters
            if (!Mathf.Approximately(smoothingDuration, 0f))
            {
                LeanTween.value(gameObject, animator.GetFloat(blendParamIdX), tx, smoothingDuration).setOnUpdate(
                    (float v) => { animator.SetFloat(blendParamIdX, v); }).setEase(easingType);
                LeanTween.value(gameObject, animator.GetFloat(blendParamIdY), ty, smoothingDuration).setOnUpdate(
                    (float v) => { animator.SetFloat(blendParamIdY, v); }).setEase(easingType);
            }
            else
            {
                animator.SetFloat(blendParamIdX, tx);
                animator.SetFloat(blendParamIdY, ty);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Needs characterPrefabGO, trackingNode and the render texture already set. The camera
        /// sees only the UIDialogCharacter layer, the whole model is moved onto that layer, and the
        /// container sits beside the tracking node under its parent. One Render fills the texture
        /// straight away.
        /// </summary>
        private void CreateCharacterCamera()
        {
            int characterLayer = LayerMask.NameToLayer("UIDialogCharacter");

            characterCameraContainer = new GameObject();
            characterCameraContainer.name = "TrackingCamera";

            characterCamera = characterCameraContainer.AddComponent<Camera>();
            characterCamera.cullingMask = 1 << characterLayer;
            characterCamera.clearFlags = CameraClearFlags.Color;
            characterCamera.targetTexture = characterRenderTexture;

            characterCameraContainer.transform.SetParent(trackingNode.parent, false);
            GameObjectUtils.SetLayerRecursive(characterPrefabGO, characterLayer);

            characterCamera.Render();
        }

        /// <summary>
        /// Places the camera container in the space of the tracking node's parent. z is the camera
        /// node's forward, in that node's local space, scaled by the offset's z; x and y come
        /// straight from the offset, with the height offset added to y. For example, local forward
        /// (0,0,1), offset (0,0,1.25) and height 0.8 give (0, 0.8, 1.25). The camera is then turned
        /// 180 degrees in yaw to face back.
        /// </summary>
        private void UpdateLookAtCamera()
        {
            if (characterCamera == null)
            {
                return;
            }

            Vector3 v = uiCameraNode.worldToLocalMatrix.MultiplyVector(uiCameraNode.forward);
            characterCameraPosition = v * CharacterCameraOffset.z;

            characterCameraPosition.x = characterCameraOffset.x;
            characterCameraPosition.y = characterCameraHeightOffset + characterCameraOffset.y;
            characterCameraContainer.transform.localPosition = characterCameraPosition;

            characterCamera.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
        }

        public void TogglePlatform(bool visible)
        {
            if (platformGameObject != null)
                platformGameObject.SetActive(visible);
        }

        #endregion
    }
}
