/*
 * Drives one catchable object in a scroll-game chunk through its life. Init binds it to its chunk
 * and a CatchableVO and shows its outline. Reveal renames the object after the item and asks the
 * radar for a marker. Catch plays the splash and catch animation and flies a doober to a target;
 * OnCatchComplete then removes the marker and finishes the object. The catchableVO field is shared
 * by all of these and is replaced on each Init, Catch and Reveal call. CatchableDef is the
 * matching data definition.
 */
using System;
using UnityEngine;
using Kitty.Fishing;
using Core;
using LoggerFactory = gs.LoggerFactory;
using Kitty.GameStates.World.Doobers;
using Kitty.Managers;

namespace Kitty.ScrollGame
{
    public class CatchableView : ChunkObjectView
    {
        private const string FISHING_BUCKET_NAME  = "fishingpondcat:attach_fish";

        #region Inspector exposed properties
        [SerializeField] private GameObject outlineGO;
        [SerializeField] private Animator fishOutlineAnimator;
        [SerializeField] private SpriteRenderer outlineSpriteRenderer;
        [SerializeField] private Color defaultOutlineSpriteColor;
        [SerializeField] private CatchAnimation catchAnimation;
        [SerializeField] private string definitionType;
        #endregion

        public CatchableVO CatchableVO { get { return catchableVO; } }
        public virtual string DefinitionType { get { return definitionType; } }

        private CatchableVO catchableVO;
        private Action onCatchCompleteCallback;

        #region Interface

        public void Init(int chunkId, string catchableGuid, Action<string> removeObject, CatchableVO catchableVO, CatchableDef def)
        {
            // The base Init runs first. The VO must be stored before the ItemId check below,
            // because that check reads it back through the CatchableVO property.
            Init(chunkId, catchableGuid, removeObject, def);
            this.catchableVO = catchableVO;
            
            ShowOutline();
            SetSelection(ChunkObjectSelection.None);

            if (catchAnimation != null)
            {
                catchAnimation.Hide();
            }

            // An object whose VO already carries an item is revealed at once, with no animation
            // and no callback.
            if (!string.IsNullOrEmpty(CatchableVO.ItemId))
            {
                Reveal(catchableVO, false, null);
            }
        }

        #region Overrides

        public override void Dispose()
        {
            base.Dispose();
            // Tweens on this object are cancelled before the VO is released, so none can run
            // against a disposed VO.
            LeanTween.cancel(this.gameObject);
            
            // Fire event to remove marker from radar
            Core.GlobalEventDispatcher.DispatchEvent("FISH_DESTROY_MARKER", this);

            catchableVO.Dispose();
            catchableVO = null;
            onCatchCompleteCallback = null;
        }

        public override void Catch(CatchableVO catchableVO, Camera gameCamera, Transform dooberTarget, Action catchComplete)
        {
            this.catchableVO = catchableVO;
            this.onCatchCompleteCallback = catchComplete;

            HideOutline();
            FishingFXContainer.Instance.PlayBigSploosh(transform.position, transform);

            // This action runs either when it is handed to the catch animation or directly,
            // depending on whether a CatchAnimation is assigned.
            Action dooberAction = () =>
            {
                // A zero amount skips the doober and finishes the catch at once, passing a null
                // Doober.
                if(catchableVO.ItemAmount == 0) // if item amount is 0 then dont show doober
                {
                    OnCatchComplete (null);
                    return;
                }
                // Instantiate and start doober animation
                Vector3 worldPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
                // The object's on-screen point in the game camera is mapped into the UI camera's
                // world space. The doober therefore starts where the fish appears, and z is zeroed
                // so the point lies on the UI camera's near plane.
                Vector3 screenPosition = gameCamera.WorldToScreenPoint(worldPosition);
                screenPosition.z = 0f;
                Vector3 dooberStart = UICamera.mainCamera.ScreenToWorldPoint(screenPosition);
                string doobieIconKey = ItemManager.GetIconAssetKey(catchableVO.ItemId);
                DooberManager.Instance.AddTweeningDoober(new DooberParams { Icon = doobieIconKey,
                                                                            StartPosUIWorldSpace = dooberStart,
                                                                            Destination = dooberTarget,
                                                                            OnComplete = OnCatchComplete,
                                                                            Context = catchableVO.DeltaContext });
            };

            // Play catch animation
            if (catchAnimation != null)
            {
                catchAnimation.Play(catchableVO, dooberAction);
            }
            else
            {
                dooberAction();
            }
        }

        public override void Reveal(CatchableVO catchableVO, bool playAnim = true, Action revealComplete = null)
        {
            this.catchableVO = catchableVO;

            // With an empty ItemId only the VO is stored: no marker is created, the object is not
            // renamed and revealComplete is not called.
            if (!string.IsNullOrEmpty(catchableVO.ItemId))
            {
                // Fire event to add marker to radar
                Core.GlobalEventDispatcher.DispatchEvent("FISH_CREATE_MARKER", this);

                if (revealComplete != null)
                {
                    revealComplete();
                }

                // Rename Object 
                gameObject.transform.name = catchableVO.ItemId;
            }
        }

        #endregion
        #endregion

        #region Private methods
        
        private void OnCatchComplete(Doober doober)
        {
            // Fire event to remove marker from radar
            Core.GlobalEventDispatcher.DispatchEvent("FISH_DESTROY_MARKER", this);

            if (onCatchCompleteCallback != null)
            {
                // The caller's callback runs before the base OnComplete.
                onCatchCompleteCallback();
            }

            OnComplete();
        }

        private void HideOutline()
        {
            if (outlineGO != null)
            {
                outlineGO.SetActive(false);
            }
        }

        private void ShowOutline()
        {
            if(outlineGO != null)
            {
                outlineGO.SetActive(true);
            }
        }

        private void ShowMesh()
        {
            if(outlineGO != null)
            {
                outlineGO.SetActive(false);
            }
        }
        #endregion

        #region Tool target interface
        public override bool CanBeTargeted(SGToolInteraction interaction)
        {
            // Destroy is never allowed. Radar is allowed only while the VO has no ItemId, that is,
            // before a reveal. Any other interaction is allowed.
            switch(interaction)
            {
                case SGToolInteraction.Destroy:
                {
                    return false;
                }
                case SGToolInteraction.Radar:
                {
                    return String.IsNullOrEmpty(catchableVO.ItemId);
                }
            }
            return true;
        }

        public override bool IsValidTarget(SGToolInteraction interaction)
        {
            switch(interaction)
            {
                case SGToolInteraction.Destroy:
                    return false;
            }
            return true;
        }
        #endregion

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Unity Editor expects non-static method.")]
        public Bounds GetBounds()
        {
            // The first BoxCollider on this object or its children is used. The bounds are centred
            // on that collider's transform position, and their size is the collider's local size,
            // with no transform scale applied.
            var collider = gameObject.GetComponentInChildren<BoxCollider>();
            return new Bounds(collider.transform.position, collider.size);
        }


        public override void SetSelection(ChunkObjectSelection selection)
        {
            for (int i = 0; i < renderersToHighlight.Length; ++i)
            {
                switch(selection)
                {
                    case ChunkObjectSelection.None:
                    {
                        // Reading Renderer.material gives each renderer its own material instance,
                        // so these colour changes do not reach a shared material. None restores
                        // the inspector's default outline colour.
                        renderersToHighlight[i].material.color = defaultOutlineSpriteColor;
                        break;
                    }
                    case ChunkObjectSelection.Valid:
                    {
                        renderersToHighlight[i].material.color = validSelectColor;
                        break;
                    }
                    case ChunkObjectSelection.Invalid:
                    {
                        renderersToHighlight[i].material.color = invalidSelectColor;
                        break;
                    }
                }
            }
        }
    }

    public class CatchableDef : ChunkObjectDef
    {
        public CatchableDef(object config = null)
        :base(config)
        {
        }
        
        #region Public Properties
        /// <summary>
        /// Because this is declared with new, callers that hold a ChunkObjectDef reference get the
        /// base Type and not this property. Subclasses can override it.
        /// </summary>
        public new virtual string Type { get { return null; } }
        #endregion
        #region Overrides

        public override ChunkObjectDef Clone()
        {
            // This always builds a plain CatchableDef, so a subclass needs its own Clone override
            // to keep its type.
            return new CatchableDef(gs.data.Data.Clone(Config));
        }
        #endregion
    }
}
