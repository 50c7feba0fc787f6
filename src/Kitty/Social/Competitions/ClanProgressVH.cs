using System;
using System.Collections.Generic;
using Kitty.Social.Clans;
using TMPro;
using UnityEngine;

namespace Kitty.Social.Competitions
{
    /// <summary>
    /// One clan's lane in the competition standings: the clan's badge and name, and a rider on a horizontal track
    /// (in its own scroll view) at the clan's score. The track runs from 0 at its left end to trackScore at its
    /// right end (trackWidth local units); mile markers every markerStep points and, for the player's clan, the
    /// checkpoint gifts sit along it. Play moves the rider from the score the player last saw to the current one.
    /// </summary>
    public class ClanProgressVH : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro clanNameLabel;
        [SerializeField]
        private TextMeshPro scoreLabel;
        [SerializeField]
        private ClanBadgeRenderer badgeRenderer;
        [SerializeField]
        private UIScrollView scrollView;
        [SerializeField]
        private Transform trackContainer;
        [SerializeField]
        private Transform rider;
        [SerializeField]
        private Transform progressAnchor;
        [SerializeField]
        private float trackWidth = 2000f;
        [SerializeField]
        private int markerStep = 100;
        [SerializeField]
        private float rideTime = 1.5f;

        private readonly List<StandingsCheckpointVH> markers = new List<StandingsCheckpointVH>();
        private readonly List<ClanStandingsGiftVH> gifts = new List<ClanStandingsGiftVH>();
        private int trackScore = 1;
        private ClanProxy clanProxy;

        public ClanStandingsVO VO { get; private set; }

        public UIScrollView ScrollView
        {
            get { return scrollView; }
        }

        /// <summary>The point that follows the rider (what the standings center on).</summary>
        public Transform ProgressAnchor
        {
            get { return progressAnchor != null ? progressAnchor : rider; }
        }

        public void Init()
        {
            VO = null;
        }

        /// <summary>Shows a clan at the start of its ride (its previous score); null hides the lane.</summary>
        public void UpdateView(ClanStandingsVO vo, int maxScore)
        {
            VO = vo;
            gameObject.SetActive(vo != null);
            if (vo == null)
            {
                WatchClan(null);
                return;
            }

            int furthest = Math.Max(maxScore, vo.checkpoints != null && vo.checkpoints.Length > 0 ? vo.checkpoints[vo.checkpoints.Length - 1] : 0);
            trackScore = Math.Max(1, furthest + markerStep);

            WatchClan(ClientClanManager.GetClanProxy(vo.clanId));
            SetRiderScore(vo.previousScore);
        }

        /// <summary>Places a mile marker every markerStep points up to maxScore.</summary>
        public void UpdateMileMarkers(int maxScore, StandingsCheckpointVH template)
        {
            int count = markerStep > 0 ? Math.Max(0, trackScore / markerStep) : 0;
            for (int i = 0; i < count; i++)
            {
                if (i >= markers.Count)
                {
                    GameObject marker = Instantiate(template.gameObject);
                    marker.transform.SetParent(TrackParent, false);
                    markers.Add(marker.GetComponent<StandingsCheckpointVH>());
                }
                int score = (i + 1) * markerStep;
                markers[i].gameObject.SetActive(true);
                markers[i].SetScore(score);
                markers[i].transform.localPosition = new Vector3(ScoreToX(score), 0f, 0f);
            }
            for (int i = count; i < markers.Count; i++)
            {
                markers[i].gameObject.SetActive(false);
            }
        }

        /// <summary>Places a gift at each checkpoint score, open once the clan's current score reaches it.</summary>
        public void UpdateRewardMarkers(int[] checkpoints, ClanStandingsGiftVH template)
        {
            checkpoints = checkpoints ?? new int[0];
            for (int i = 0; i < checkpoints.Length; i++)
            {
                if (i >= gifts.Count)
                {
                    GameObject gift = Instantiate(template.gameObject);
                    gift.transform.SetParent(TrackParent, false);
                    gifts.Add(gift.GetComponent<ClanStandingsGiftVH>());
                }
                gifts[i].gameObject.SetActive(true);
                gifts[i].UpdateView(checkpoints[i], VO != null && VO.currentScore >= checkpoints[i]);
                gifts[i].transform.localPosition = new Vector3(ScoreToX(checkpoints[i]), 0f, 0f);
            }
            for (int i = checkpoints.Length; i < gifts.Count; i++)
            {
                gifts[i].gameObject.SetActive(false);
            }
        }

        /// <summary>Rides from the previous score to the current one; onMove is called as the rider moves, onComplete at the end.</summary>
        public void Play(Action onMove, Action onComplete)
        {
            if (VO == null || rider == null)
            {
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
            }
            LeanTween.cancel(gameObject);
            int from = VO.previousScore;
            int to = VO.currentScore;
            if (from == to)
            {
                SetRiderScore(to);
                if (onMove != null)
                {
                    onMove();
                }
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
            }
            LeanTween.value(gameObject, from, to, rideTime)
                .setEase(LeanTweenType.easeInOutQuad)
                .setOnUpdate((float score) =>
                {
                    SetRiderScore(Mathf.RoundToInt(score));
                    if (onMove != null)
                    {
                        onMove();
                    }
                })
                .setOnComplete(() =>
                {
                    SetRiderScore(to);
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                });
        }

        private void WatchClan(ClanProxy proxy)
        {
            if (clanProxy != null)
            {
                clanProxy.OnUpdate -= ShowClanName;
            }
            clanProxy = proxy;
            if (clanProxy != null)
            {
                clanProxy.OnUpdate += ShowClanName;
            }
            if (badgeRenderer != null)
            {
                badgeRenderer.ClanProxy = clanProxy;
            }
            ShowClanName();
        }

        private void ShowClanName()
        {
            if (clanNameLabel != null)
            {
                clanNameLabel.text = clanProxy != null && clanProxy.Clan != null ? clanProxy.Clan.displayName : string.Empty;
            }
        }

        private void OnDestroy()
        {
            WatchClan(null);
        }

        private Transform TrackParent
        {
            get { return trackContainer != null ? trackContainer : transform; }
        }

        private float ScoreToX(int score)
        {
            return trackWidth * Mathf.Clamp01(score / (float)trackScore);
        }

        private void SetRiderScore(int score)
        {
            if (scoreLabel != null)
            {
                scoreLabel.text = score.ToString();
            }
            if (rider != null)
            {
                Vector3 position = rider.localPosition;
                position.x = ScoreToX(score);
                rider.localPosition = position;
            }
        }
    }
}
