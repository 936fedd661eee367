/*
 * Shows kill banners: an icon with a sound and the victim's nickname, for kill streaks and special
 * combat events. Each event appends steps to a ContinuesPath ticked in Update, so banners play one
 * after another. Each banner is set up, fades in over 0.1 s, holds for 0.7 s, fades out over 0.5
 * s, and then waits while the end-game counter or killer info is showing. When no image is to be
 * shown, the sound plays and the queue waits for its length. Once end-game stats appear, the path
 * is dropped and later events are ignored.
 */
namespace DalriVex.FlatArmy
{
	using System;
	using System.Collections.Generic;
	using UnityEngine.UI;
	using UnityEngine;

	public class KillBannerControl : BaseBindableBehaviour
	{
		public enum CombatEventEnum
		{
			None,
			Assist,
			Combobreaker,
			FirstBlood,
			Headshot,
			Shutdown
		}

		[Serializable]
		public struct EventInfo
		{
			public CombatEventEnum type;
			public Sprite          image;
			public AudioClip       sound;
			/// <summary>
			/// Preferred height given to the combo container while this event's banner is shown.
			/// </summary>
			public float           size;
		}


		public Image icon;
		
		public Text nickname;
		
		public List<EventInfo> killStreakEvents;
		public List<EventInfo> specialEvents;

		public LayoutElement comboContainer;
		public CanvasGroup nickNameContainer;

		private ContinuesPath path;

		private void Update()
		{
			if (path != null)
				path.Update();
		}

		private void Start()
		{
			path = new ContinuesPath();

			BindEvent("combat_kill_strike", OnChangeSeries);
			BindEvent("combat_kill_event", OnShowCombatKillEvent);
			BindChangeField("endgame_counter_state", OnCounterStateChanged);
			BindChangeField("show_end_game_stats", OnChangedShowEndGameStats);

			icon.enabled = true;
			var col = icon.color;
			col.a = 0;
			icon.color = col;
			// The icon stays enabled but fully transparent between banners, so the fades only need
			// to change alpha.
			nickNameContainer.alpha = 0;
        }

		private void OnChangedShowEndGameStats()
		{
			if (Main.Instance.Data.GetBool("show_end_game_stats"))
			{
				path = null;
				icon.enabled = false;
			}
		}

		private void OnCounterStateChanged()
		{
			if (Main.Instance.Data.GetBool("endgame_counter_state"))
			{
				icon.enabled = false;
			}
		}

		private void SetVictimNickname(string name)
		{
			if (String.IsNullOrEmpty(name))
				nickname.text = String.Empty;
			else
				nickname.text = name;
		}

		private void OnChangeSeries(FSM.ZEventArgs args)
		{
			// Expects a streak count from 1 up to the list length, so a streak of 1 uses entry 0.
			int streakIndex = (int)args.Args[0] - 1;

			var einfo = killStreakEvents[streakIndex];
			CreateKillEvent(einfo, (string)args.Args[1]);
		}

		private void OnShowCombatKillEvent(FSM.ZEventArgs args)
		{
			var eventEnum = (CombatEventEnum) (int) args.Args[0];
			// Find over a list of structs returns a default EventInfo when nothing matches. That
			// entry has no image and no sound, so nothing is queued.
			var einfo = specialEvents.Find(info => info.type == eventEnum);
			CreateKillEvent(einfo, (string)args.Args[1]);
		}

		private void CreateKillEvent(EventInfo eInfo, string victimName)
		{
			// The queue is gone once end-game stats show, so later events are dropped.
			if (path == null)
				return;

			Sprite toShow = null;
			// While the end-game counter is showing, the image is suppressed and the event falls
			// through to sound only.
			var endgameCounterShown = Main.Instance.Data.GetBool("endgame_counter_state");
			if (!endgameCounterShown)
			{
				toShow = eInfo.image;
			}
			var sound = eInfo.sound;

			if (toShow != null)
			{
				BuildPath(toShow, sound, eInfo.size, victimName);
				return;
			}

			if (sound != null)
			{
				// Holds the queue for the clip length plus 0.3 s; for example, a 1.2 s clip holds
				// it for 1.5 s.
				var duration = sound.length + 0.3f;

				path.Add(new DContinueVoidAction(() =>
				{
					EffectManager.PlayUISoundClip(sound);
				}));
				path.Add(new DContinueActionWithPath((p) =>
				{
					if (p.DeltaF < duration)
					{
						return Statuses.Continue;
					}
					else
						return Statuses.Next;
				}));
			}
		}

		private void BuildPath(Sprite toShow, AudioClip sound, float size, string victimName)
		{
			path.Add(new DContinueActionWithPath((p) =>
			{
				EffectManager.PlayUISoundClip(sound);
				icon.sprite = toShow;
				comboContainer.preferredHeight = size;
				SetVictimNickname(victimName);

				return Statuses.Next;
			}));

			path.Add(new DContinueActionWithPath(ShowImage));
			path.Add(new DContinueActionWithPath(WaitImage));
			path.Add(new DContinueActionWithPath(CloseImage));
			path.Add(new DContinueActionWithPath(TransiteImage));
		}

		/// <summary>
		/// Alpha is DeltaF / 0.1 clamped to 0..1, so a DeltaF of 0.05 gives half opacity for both
		/// the icon and the nickname.
		/// </summary>
		private Statuses ShowImage(ContinuesPath p)
		{
			if (!CanShow)
			{
				return Statuses.Next;
			}

			var col = icon.color;
			var totalDuration = 0.1f;
			var t = Mathf.Clamp01(p.DeltaF / totalDuration);
			col.a = t;
			icon.color = col;
			nickNameContainer.alpha = t;

			if (t < 1)
			{
				return Statuses.Wait;
			}

			return Statuses.Next;
		}

		private Statuses WaitImage(ContinuesPath p)
		{
			if (!CanShow)
			{
				return Statuses.Next;
			}

			var t = 0.7f;
			if (p.DeltaF < t)
			{
				return Statuses.Wait;
			}

			return Statuses.Next;
		}

		private Statuses CloseImage(ContinuesPath p)
		{
			if (!CanShow)
			{
				return Statuses.Next;
			}

			// When the icon was disabled by the end-game counter or the stats, the fade-out is
			// skipped.
			if (!icon.enabled)
			{
				return Statuses.Next;
			}

			var totalDuration = 0.5f;
			var t = Mathf.Clamp01(p.DeltaF / totalDuration);
			var col = icon.color;
			nickNameContainer.alpha = 1 - t;
			col.a = (1 - t);
			icon.color = col;

			if (t < 1)
			{
				return Statuses.Wait;
			}

			return Statuses.Next;
		}

		/// <summary>
		/// Ends each banner's sequence: while showing is blocked it hides the banner and keeps the
		/// path waiting here, which stops later banners from starting.
		/// </summary>
		private Statuses TransiteImage(ContinuesPath p)
		{
			if (!CanShow)
			{
				var col = icon.color;
				nickNameContainer.alpha = 0;
				col.a = 0;
				icon.color = col;

				return Statuses.Wait;
			}
			else
				return Statuses.Next;
		}

		/// <summary>
		/// Banners are blocked while either the end-game counter or the killer info is showing.
		/// </summary>
		private bool CanShow
		{
			get
			{
				return !Main.Instance.Data.GetBool("endgame_counter_state")
					&& !Main.Instance.Data.GetBool("killer_info_showing_state");
			}
		}
	}
}
