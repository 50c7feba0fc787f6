/*
 * Drives one tool button. Init wires drag-and-drop and tooltip callbacks on the view and shows the
 * lock, uses, cooldown and enabled state. A drag is refused unless ReadyToUse; while dragging,
 * each move asks the game's physics for selections and tints them, and a release uses the tool if
 * the selection is valid. UseTool consumes an item, starts the cooldown and dispatches catch,
 * destroy or reveal per object. Each completion counts down toolTargetCheckSum, and the last one
 * re-enables tools and may move the driver. Update ticks the cooldown and refreshes the view when
 * it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core;
using Kitty.DataModel;
using Kitty.Managers;

namespace Kitty.ScrollGame
{
	public class SGToolController : IDisposable
	{
		private ScrollGameInstance game;
		private SGToolDef toolDef;
		private SGToolView toolView;
		private List<ChunkObjectView> selections = new List<ChunkObjectView>();

		/// <summary>
		/// Counts the per-object completions still pending from the last use. UseTool sets it to
		/// the selection count, and OnUseToolComplete decrements it.
		/// </summary>
		private int toolTargetCheckSum;
		
		public SGToolController()
		{
		}

		public void Init(ScrollGameInstance game, SGToolDef toolDef, SGToolView toolView)
		{
			this.game = game;
			this.toolDef = toolDef;
			this.toolView = toolView;

			CooldownTime = 0f;

			toolView.RegisterDragDrop(OnDragDropStarted);
			toolView.RegisterTooltip(OnShowTooltip);		

			toolView.SetIcon(IconId);

			if (ItemBound)
			{
				toolView.UpdateBuyMoreInteractor(toolDef.ItemId);
			}

			Enabled = true;
			UpdateToolState();
		}

		public void Dispose()
		{		
			toolView.DeregisterTooltip(OnShowTooltip);		
			toolView.DeregisterDragDrop(OnDragDropStarted);

			game = null;
			toolView = null;
			toolDef = null;
		}

		public void Update(float dt)
		{
			if (CooldownTime > 0f)
			{
				// Clamping makes the exact zero check below fire once. For example, with 0.3 s
				// left and dt = 0.5, the time becomes 0, the meter shows 0 and the state is
				// refreshed.
				CooldownTime = Mathf.Max(CooldownTime - dt, 0f);
				toolView.SetCooldownMeter(CooldownTime/toolDef.Cooldown);
				if (CooldownTime == 0f)
				{
					UpdateToolState();
				}
			}
		}

		public void UpdateToolState()
		{
			if (!Unlocked)
			{
				toolView.SetLocked();
				toolView.SetToolDisabled();
				return;
			}

			toolView.SetUnlocked();

			// A tool with no bound item always reports one use, so it never shows as expired.
			int uses = UsesAvailable;
			if (uses == 0)
			{
				toolView.SetUsesExpired();
			}
			else
			{
				toolView.SetUsesAvailable(uses);
			}

			bool inCooldown = CooldownTime>0f;
			if (inCooldown)
			{
				toolView.SetCooldownInProgress();
				toolView.SetCooldownMeter(CooldownTime/toolDef.Cooldown);	
			}
			else
			{
				toolView.SetCooldownComplete();
			}

			if (Enabled)
			{
				toolView.SetToolEnabled();
			}
			else
			{
				toolView.SetToolDisabled();
			}
		}

		public bool Enabled
		{
			get; set;
		}

		public bool ItemBound
		{
			get
			{
				return !string.IsNullOrEmpty(toolDef.ItemId);
			}
		}

		public float CooldownTime
		{
			get; private set;
		}

		public int UsesAvailable
		{
			get
			{
				return ItemBound ? (int)InventoryManager.InventoryItemCount(toolDef.ItemId) : 1;					
			}
		}

		public string IconId
		{
			get
			{
				// An explicit icon id wins over the item's icon. If neither exists, the result is
				// null.
				if (!string.IsNullOrEmpty(toolDef.IconId))
				{
					return toolDef.IconId;
				}

				if (ItemBound)
				{
					return ItemManager.GetIconAssetKey(toolDef.ItemId);
				}
				return null;
			}
		}

		public bool Unlocked
		{
			get
			{
				// The level requirement is checked before the quest requirement, and either one
				// alone keeps the tool locked.
				if (toolDef.LevelReq > PlayerModel.Instance.Level)
				{
					return false;
				}
				
				if (!string.IsNullOrEmpty(toolDef.QuestReq) && !KittyQuestManager.IsQuestCompleted(toolDef.QuestReq))
				{
					return false;
				}
				return true;
			}
		}

		public bool ReadyToUse
		{
			get
			{
				if (!Unlocked)
				{
					return false;
				}

				if (UsesAvailable == 0)
				{
					return false;
				}

				if (CooldownTime > 0)
				{
					return false;
				}
				// Enabled is checked last, after lock, uses and cooldown.
				return Enabled;
			}
		}

		private void OnDragDropStarted(GameObject go)
		{
			if (!ReadyToUse)
			{
				// When the tool is not ready, the dragged object is destroyed and no handlers are
				// subscribed.
				GameObject.Destroy(go);
				return;
			}

			toolView.BeginDrag(go);

			toolView.CurrentDragItem.DragDropMovedEvent += OnCurrentDragMoved;
			toolView.CurrentDragItem.DragDropReleasedEvent += OnCurrentDragReleased;	

			if (ItemBound)
			{
				// The count minus one is only a preview during the drag. The inventory is reduced
				// in UseTool, and UpdateToolState restores the real count after the drag ends.
				toolView.SetUsesAvailable(UsesAvailable-1);
			}
		}
		
		private bool UpdateSelections()
		{
			Vector3 screenPoint = UICamera.currentCamera.WorldToScreenPoint(toolView.CurrentDragItem.transform.position);			
			
			// Old highlights are cleared first, because the out parameter below replaces the list
			// object.
			selections.ForEach(x => x.SetSelection(ChunkObjectSelection.None));
			selections.Clear();

			Vector3 outInteractionWorldPos;
			bool valid = game.Physics.GetSelectionsFromScreenPoint(screenPoint, toolDef.Interaction, toolDef.Radius, out selections, out outInteractionWorldPos);						
			Kitty.ScrollGame.ChunkObjectSelection selectionType = Kitty.ScrollGame.ChunkObjectSelection.None;
			// An empty selection stays None even when valid is true, as with Move over the screen.
			if (selections.Count > 0)
			{
				selectionType = valid ? Kitty.ScrollGame.ChunkObjectSelection.Valid : Kitty.ScrollGame.ChunkObjectSelection.Invalid;
			}

			if (valid)
			{
				selections.ForEach(x => x.SetSelection(selectionType));
			}
			else
			{
				selections.ForEach(x => x.SetSelection(selectionType));
			}

			toolView.SetSelection(selectionType);

			if (toolDef.Radius > 0f)
			{
				game.View3D.ShowRadiusIndicator(outInteractionWorldPos, toolDef.Radius);
			}

			if (game.View3D.GameCharacter != null)
			{
				// The fraction of the game camera's width; for example, x = 540 on a 1080-pixel
				// camera gives 0.5.
				float xRatio = screenPoint.x/game.View3D.GameCamera.pixelWidth;				
				game.View3D.GameCharacter.TryFollowTool(xRatio);
			}	

			return valid;
		}

		private void UseTool()
		{
			if (ItemBound)
			{
				InventoryManager.RemoveConsumedItem(toolDef.ItemId, 1, "Fishing", "Use", string.Empty, string.Empty);
			}

			if (game.View3D.GameCharacter != null && (toolDef.Interaction != SGToolInteraction.Radar)) //Radar shouldn't trigger primary action
			{
				game.View3D.GameCharacter.TryUseTool();
			}

			if (toolDef.Cooldown>0)
			{
				CooldownTime = toolDef.Cooldown;
			}

			if (game.GameData.GameDef.DisableToolsOnUse)
			{
				game.SetToolsEnabled(false);
			}
			
			if (toolDef.ActivateAudioClip != null)
			{
				AudioManager.PlayAudioDirect(toolDef.ActivateAudioClip);
			}

			// The counter is set before dispatching because completions can run at once, as the
			// base ChunkObjectView callbacks do.
			toolTargetCheckSum = selections.Count;
			switch (toolDef.Interaction)
			{
				case SGToolInteraction.Catch:
					foreach (ChunkObjectView objectView in selections)
					{	
						CatchableVO catchVO = game.GameData.CatchCatchable(objectView.ChunkId, objectView.Guid, toolDef);
					
						// When the delta is applied, the score label shows its value. The game is
						// checked for null because Dispose may have run first.
						catchVO.DeltaContext.Applied += (sender, e)=>{					
							IDeltaContext ctx = (IDeltaContext)sender;
							if (game != null && game.View2D != null)
							{
								game.View2D.UpdateScoreLabel((int)ctx.DeltaValue);
							}
						};

						ChunkObjectMarker marker;
						
						// Without markers on catch, any existing marker fades out and is destroyed
						// now. Setting marker to null keeps the catch callback from repeating
						// this.
						if(game.GameData.GameDef.ShowUIMarkerOnCatch)
						{
							marker = game.View2D.CreateChunkObjectMarker(objectView, game.View3D.GameCamera, catchVO);
						}
						else
						{
							marker = game.View2D.TryGetChunkObjectMarker(objectView);
							if (marker != null)
							{
								marker.PlayAnimOutro(()=>{
									game.View2D.DestroyChunkObjectMarker(objectView);
								});
								marker = null;
							}
						}										

						objectView.Catch(catchVO, game.View3D.GameCamera, game.View2D.CatchableDooberTarget, ()=>{
							if (marker != null)
							{	
								marker.PlayAnimOutro(()=>{
									game.View2D.DestroyChunkObjectMarker(objectView);	
								});
							}
							OnUseToolComplete();

						});
					}
					
					break;
				case SGToolInteraction.Destroy:
					foreach (ChunkObjectView objectView in selections)
					{
						game.GameData.DestroyDebris(objectView.ChunkId, objectView.Guid);
						objectView.Destroy(()=>{	
							OnUseToolComplete();					
						});
					}
										
					break;
				case SGToolInteraction.Radar:
					foreach (ChunkObjectView objectView in selections)
					{
						CatchableVO catchVO = game.GameData.RevealCatchable(objectView.ChunkId, objectView.Guid);
		
						objectView.Reveal(catchVO, true, ()=>{
							game.View2D.CreateChunkObjectMarker(objectView, game.View3D.GameCamera, catchVO);
							OnUseToolComplete();			
						});
					}
					
					break;
				case SGToolInteraction.Move:
					// Move has no targets, so the counter goes from 0 to -1, which passes the
					// check in OnUseToolComplete and completes at once.
					OnUseToolComplete();					
					break;
			}
		}

		private void OnUseToolComplete()
		{
			toolTargetCheckSum--;
			if (toolTargetCheckSum > 0)
			{
				return;
			}
			
			// Tools are re-enabled here even when DisableToolsOnUse turned them off, and may be
			// disabled again during the move.
			game.SetToolsEnabled(true);
			
			if (toolDef.MoveAmount > 0)
			{
				Action onMoveComplete = null;
				if (game.GameData.GameDef.DisableToolsOnMove)
				{
					game.SetToolsEnabled(false);
					onMoveComplete = ()=>{
						game.SetToolsEnabled(true);
					};
				}
				game.Driver.OnToolUsed(toolDef.MoveAmount, onMoveComplete);		
			}
			
		}

		/// <summary>
		/// Cancels an active drag without using the tool, with the same cleanup as a release. It
		/// also tolerates a missing drag item.
		/// </summary>
		public void StopDragging()
		{
			if (game.View3D.GameCharacter != null)
			{
				game.View3D.GameCharacter.TryPlayIdle();
			}

			foreach (ChunkObjectView obj in selections)
			{
				if (obj != null)
				{
					obj.SetSelection(ChunkObjectSelection.None);
				}
			}
			selections.Clear();	
			game.View3D.HideRadiusIndicator();
			UpdateToolState();
			
			if (toolView.CurrentDragItem != null)
			{
				toolView.CurrentDragItem.DragDropMovedEvent -= OnCurrentDragMoved;
	            toolView.CurrentDragItem.DragDropReleasedEvent -= OnCurrentDragReleased;
			}
			
        	toolView.EndDrag();
		}
		
		private void OnCurrentDragMoved(Vector2 delta)
		{			
			UpdateSelections();
		}

		private void OnCurrentDragReleased(GameObject obj)
		{
			// The selection is recomputed at the release position rather than reusing the result
			// of the last move.
			bool valid = UpdateSelections();
			if (valid)
			{
				UseTool();
			}
			else
			{
				if (game.View3D.GameCharacter != null)
				{
					game.View3D.GameCharacter.TryPlayIdle();
				}
			}

			foreach (ChunkObjectView obja in selections)
			{
				if (obja != null)
				{
					obja.SetSelection(ChunkObjectSelection.None);
				}
			}
			selections.Clear();
			game.View3D.HideRadiusIndicator();
			UpdateToolState();
			toolView.CurrentDragItem.DragDropMovedEvent -= OnCurrentDragMoved;
            toolView.CurrentDragItem.DragDropReleasedEvent -= OnCurrentDragReleased;
        	toolView.EndDrag();
		}

		private void OnShowTooltip(GameObject tooltip)
		{
			string header, body;		

			// The tooltip text comes from the item definition when the tool is item-bound,
			// otherwise from the tool definition.
			if (ItemBound)
			{
				ItemDef def = ItemManager.GetItemDef(toolDef.ItemId);
				header = def.DisplayNameId;
				body = def.Description;
			}
			else
			{
				header = toolDef.DisplayNameId;
				body = toolDef.DescriptionId;
			}			

			PropertyContainer scope = new PropertyContainer();
			scope.Add("header_loc_id", header);
			scope.Add("body_loc_id", body);
			
			TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, toolView.TooltipShowSide, tooltip.transform, scope);
		}
	}
}
