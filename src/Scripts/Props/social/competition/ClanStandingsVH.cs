/*
 * Builds the clan standings list from a sorted list of standing value objects. It reuses progress
 * rows, clones new ones from hidden templates, and parks any unused rows at the end. Three headers
 * are created once and then reordered or hidden based on the row count. The client clan's row is
 * the anchor for centering: it is centered vertically in the outer scroll view. The horizontal
 * scroll view that holds it is centered on it, and every other row's horizontal scroll view is
 * shifted to the same x. The multi-drag component gets the current row scroll views so that they
 * all drag together.
 */
using UnityEngine;
using System.Collections.Generic;
using Kitty.UI;
using Core;
using System.Linq;
using System;
using Kitty.Utils;
using Kitty.Social.Competitions;

namespace Kitty.Social
{
    public class ClanStandingsVH : BaseSocialVH
    {
        public const string ASSET_ID = "SocialCompetition_CompetitionPanel";
        /// <summary>
        /// Index 0 is the top header, 1 the middle header and 2 the footer header, as used by the
        /// reorder pass in UpdateView.
        /// </summary>
        private const int STANDING_HEADER_COUNT = 3;

        [SerializeField]
        public MenuTransition menuTransition;

        [Header("Layout")]
        [SerializeField]
        private MultiDragScrollView multiDrag;

        [SerializeField]
        private UIScrollView scrollView;

        [SerializeField]
        private UILayout layout;

        [SerializeField,Header("Templates")]
        private StandingsHeaderVH headerTemplate;
        [SerializeField]
        private ClanProgressVH clanProgressTemplate;
        [SerializeField]
        private StandingsCheckpointVH checkpointTemplate;
        [SerializeField]
        private ClanStandingsGiftVH giftIconTemplate;

        [Header("Animations")]
        [Tooltip("The amount each bike will be moved back for the competition complete flow")]
        [SerializeField]
        private int finalDashAmount = 50;

        /// <summary>
        /// Headers and progress rows are kept across calls to UpdateView, so instances are reused
        /// rather than created again.
        /// </summary>
        private List<StandingsHeaderVH> headers = new List<StandingsHeaderVH>();
        private List<ClanProgressVH> progressVH = new List<ClanProgressVH>();

        /// <summary>
        /// Clears every progress row by giving it no value object and a zero maximum; the rows and
        /// headers themselves stay in place.
        /// </summary>
        public void Hide()
        {
            foreach(var vh in progressVH)
            {
                vh.UpdateView(null, 0);
            }
        }

        /// <summary>
        /// The order matters: the rows are filled first, then the headers are inserted among them
        /// by sibling index, then the layout is repositioned, and only then centered. Centering
        /// reads positions that exist only after Reposition.
        /// </summary>
        public void UpdateView(LeagueDef currentLeague, List<ClanStandingsVO> standingVOs, Action onAnimationsComplete)
        {
            //hide all the templates
            if (headerTemplate.gameObject.activeSelf)
                headerTemplate.gameObject.SetActive(false);
            if (clanProgressTemplate.gameObject.activeSelf)
                clanProgressTemplate.gameObject.SetActive(false);
            if (checkpointTemplate.gameObject.activeSelf)
                checkpointTemplate.gameObject.SetActive(false);
            if (giftIconTemplate.gameObject.activeSelf)
                giftIconTemplate.gameObject.SetActive(false);

            // The first entry's score is the scale for every row, so the list is expected to be
            // ordered from the highest score down. An empty list gives a maximum of zero.
            int maxScore = standingVOs.Count > 0 ? standingVOs[0].currentScore : 0;
            UIScrollView[] scrollViews = new UIScrollView[standingVOs.Count];

            // Set up/update clan progress cells
            for (int index = 0; index < standingVOs.Count; index++)
            {
                // A new row is created only when there are more standings than existing rows. The
                // sibling index puts it at the same position as its standing.
                if(index >= progressVH.Count)
                {
                    GameObject clanProgressObj = GameObject.Instantiate(clanProgressTemplate.gameObject);
                    clanProgressObj.SetActive(true);

                    clanProgressObj.transform.SetParent(layout.transform, false);
                    clanProgressObj.transform.SetSiblingIndex(index);

                    var clanProgress = clanProgressObj.GetComponent<ClanProgressVH>();
                    progressVH.Add(clanProgress);
                    progressVH[index].Init();
                }

                progressVH[index].UpdateView(standingVOs[index] , maxScore);
                progressVH[index].UpdateMileMarkers(maxScore, checkpointTemplate);

                // Only the client clan's row gets reward markers and the completion callback.
                // CenterHorizontal runs when its animation ends. If no entry is the client clan,
                // onAnimationsComplete is never handed to any row.
                if (standingVOs[index].isClientClan)
                {
                    progressVH[index].UpdateRewardMarkers(standingVOs[index].checkpoints, giftIconTemplate);
                    progressVH[index].Play(CenterHorizontal, onAnimationsComplete);
                }
                else
                {
                    progressVH[index].Play(null, null);
                }

                scrollViews[index] = progressVH[index].ScrollView;
            }

            // The array holds exactly one scroll view per current standing, so any stale rows past
            // the end are left out of the shared drag.
            multiDrag.HorizontalScrollViews = scrollViews;

            // Update any remaining clan progress
            for (int i = standingVOs.Count; i < progressVH.Count; i++)
            {
                // Leftover rows from an earlier, longer list are emptied and moved after every
                // other child, so they don't take a standing's slot.
                progressVH[i].UpdateView(null , 0);
                progressVH[i].transform.SetAsLastSibling();

            }

            // Set up headers cells if none have been initialized
            if (headers.Count == 0)
            {
                // Each header's Index setter also sets its localized title.
                for (int headerIndex = 0; headerIndex < STANDING_HEADER_COUNT; headerIndex++)
                {
                    GameObject headerObj = GameObject.Instantiate(headerTemplate.gameObject);
                    headerObj.SetActive(true);

                    headerObj.transform.SetParent(layout.transform, false);

                    headers.Add(headerObj.GetComponent<StandingsHeaderVH>());
                    headers[headerIndex].Index = headerIndex;
                }
            }
            
            // Reorder headers per design (top, bottom , middle)
            foreach (var header in headers)
            {
                // The headers list is filled in index order, so the footer is placed last and can
                // count which of the other headers are already active.
                if (header.Index == 0)
                {
                    header.transform.SetAsFirstSibling();
                }
                else if (header.Index == 1)
                {
                    // The middle header should only display if there are more than 6 standings
                    header.gameObject.SetActive(standingVOs.Count > 6);

                    // Sibling 4 puts the middle header after the top header and the first three
                    // rows.
                    if (header.gameObject.activeSelf)
                        header.transform.SetSiblingIndex(4);
                    else
                        header.transform.SetAsLastSibling();

                }
                else
                {
                    // The footer header should only display if there are more than 3 standings
                    header.gameObject.SetActive(standingVOs.Count > 3);

                    // This counts the standings plus every other active header. Example: 10
                    // standings with the top and middle headers active gives 12, and Min(3, 7) is
                    // 3, so the footer goes to sibling 9, ahead of the last three rows. With 5
                    // standings the middle header is hidden: 5 + 1 = 6, minus Min(3, 2) = 2, gives
                    // sibling 4.
                    var allHeadersActive = standingVOs.Count + headers.Count(x => x != header && x.gameObject.activeSelf);
                    header.transform.SetSiblingIndex(allHeadersActive - Mathf.Min(STANDING_HEADER_COUNT, standingVOs.Count - STANDING_HEADER_COUNT));
                }
            }
           


            // reposition by just calling reposition directly
            layout.Reposition();
            // Vertical centering goes first, then horizontal. Both return early when no row holds
            // the client clan.
            CenterVertical();
            CenterHorizontal();
        }

        /// <summary>
        /// Gives the progress anchor of the first row whose value object belongs to the client
        /// clan. Rows without a value object are skipped, and null is returned when none match.
        /// </summary>
        private Transform ClientProgressAnchor
        {
            get
            {
                //get the client view
                ClanProgressVH clientView = progressVH.FirstOrDefault(x => x.VO != null && x.VO.isClientClan);

                //defensive null check
                if (clientView == null)
                    return null;

                Transform progressAnchor = clientView.ProgressAnchor;

                return progressAnchor;
            }
        }

        public void CenterVertical()
        {

            Transform progressAnchor = ClientProgressAnchor;
            // defensive null check
            if (progressAnchor == null)
                return;

            scrollView.ResetPosition();
            // The scroll view is reset before centering, so the result depends only on where the
            // anchor is now.
            Core.NGUIUtilities.CenterOnChild(scrollView, progressAnchor , true,false, 8f , null , true);
        }

        /// <summary>
        /// Shifts each horizontal scroll view by the local x difference from the client's own
        /// scroll view, so that checkpoint labels line up across the rows.
        /// </summary>
        public void CenterHorizontal()
        {
            Transform progressAnchor = ClientProgressAnchor;
            // defensive null check
            if (progressAnchor == null)
                return;
            
            //get the scrollview on the proper progress
            UIScrollView horizontalSv = progressAnchor.GetComponentInParent<UIScrollView>();
            // If the anchor is not under any UIScrollView, nothing is centered.
            if (horizontalSv == null)
                return;

            horizontalSv.ResetPosition();

            UIScrollViewUtils.CenterScrollViewOnItem(horizontalSv, progressAnchor);

            // Per design, the checkpoint labels (1,2,3) they should line up under the line marker for thier current progress
            Vector3 horUiScrollLocalPos = horizontalSv.transform.localPosition;
            // This uses the array assigned in UpdateView, so the loop covers only the rows for the
            // current standings.
            foreach(var scrollView in multiDrag.HorizontalScrollViews)
            {
                if (scrollView != horizontalSv)
                {
                    scrollView.ResetPosition();

                    Vector3 vDiff = Vector3.zero;
                    // Example: if the client's scroll view sits at x = -120 and another row resets
                    // to 0, that row is moved by -120 and then held within its bounds.
                    vDiff.x = horUiScrollLocalPos.x - scrollView.transform.localPosition.x;
                    
                    scrollView.MoveRelative(vDiff);
                    scrollView.RestrictWithinBounds(true);

                }
            }


            
            
        }

        /*
         * Final Dash (Cinematics)
         */
        public int FinalDashAmount
        {
            // Read-only view of the serialized dash distance; nothing in this class uses it.
            get
            {
                return finalDashAmount;
            }
        }
        
    }
}
