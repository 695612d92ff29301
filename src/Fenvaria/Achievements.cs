/*
 * Counts named triggers toward achievements and keeps their progress in a Store.
 * AchievementsManager.Awake sets the static instance before loading each Achievement, because Load
 * and Save reach the shared Store through AchievementsManager.instance. Trigger passes a string to
 * every achievement, compares timesAchieved before and after, and raises notify with
 * Message.Achieved for each one that advanced. Achievements that need several triggers keep
 * timestamps that Update prunes each frame, and progress is written to the Store on pause and
 * quit.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Fenvaria {
	//   [Trigger][Reset] -> Tally -> [Achieve]
	// Since tally exceeds achievable count, queued (timeframe)
	
	// Trigger queues -> [Reset] -> Count tally -> Trigger / Reset -> [Achieve] 

	public class AchievementsManager : MonoBehaviour {

		[Header("Store")]
		public Store store;

		[Header("Achievements")]
		public Achievement[] achievements;
				
		public static AchievementsManager instance { get; private set; }
		
		public event Action<Message, object[]> notify;
		
		public enum Message {
			Achieved
		}
		
		void Notify(Message what, params object[] args) {
			if(notify != null) {
				notify(what, args);
			}
		}
		
		void Awake() {
			instance = this;
			foreach(Achievement achievement in achievements) {
				achievement.Awake();
			}
		}

		void Update() {
			// purge expired timestamps
			foreach(Achievement achievement in achievements) {
				achievement.Update();
			}
		}
		
		// send a trigger to the achievements manager
		public void Trigger(string trigger) {
			foreach(Achievement achievement in achievements) {
				// OnTrigger returns nothing, so a rise in timesAchieved after the call is the only
				// sign that this trigger completed the achievement.
				int timesAchieved = achievement.timesAchieved;
				achievement.OnTrigger(trigger);
				if(achievement.timesAchieved > timesAchieved) {
					Notify(Message.Achieved, achievement);
				}
			}
		}
		
		void OnApplicationPause() {
			Save();
		}
		
		void OnApplicationQuit() {
			Save();
		}
		
		// save progress, so it can be recovered
		void Save() {
			foreach(Achievement achievement in achievements) {
				achievement.Save();
			}
		}
	}
	
	[Serializable]
	public class Achievement {
		[Header("Identification")]
		public string name;
		public string id;
		public bool persistent;
		
		[Header("Triggering")]
		public string trigger;
		/// <summary>
		/// Number of triggers needed within the timeframe; 0 or less means one matching trigger
		/// achieves at once.
		/// </summary>
		public int count;
		/// <summary>
		/// Window in hours, compared against TotalHours; 0 or less keeps timestamps forever.
		/// Example: 0.5 drops triggers older than 30 minutes.
		/// </summary>
		public float timeframe;
		/// <summary>
		/// Cap on timesAchieved; 0 or less means no cap.
		/// </summary>
		public int maxTimesAchieved = 0;
		
		[Header("Resetting")]
		public string reset;
		
		[Header("Google Play Services")]
		public string googlePlayId;
		
		[HideInInspector] public int timesAchieved;

		List<DateTime> _timeStamps = new List<DateTime>();
		
		public void Awake() {
			Load();
		}
		
		public void Update() {
			PurgeExpiredTimeStamps();
		}
		
		public bool canBeAchieved {
			get {
				if(maxTimesAchieved > 0) {
					if(timesAchieved >= maxTimesAchieved) {
						return false;
					}
				}
				return true;
			}
		}
		
		public bool hasBeenAchieved {
			get {
				return timesAchieved > 0;
			}
		}

		public void OnTrigger(string the_trigger) {
			// The reset check comes first, so a string equal to both reset and trigger clears the
			// tally instead of counting.
			if(the_trigger == reset) {
				Restart();
				return;
			}
			
			if(the_trigger != trigger) {
				return;
			}
			
			if(!canBeAchieved) {
				return;
			}

			if(count > 0) {
				// trigger sets
				PurgeExpiredTimeStamps();
				_timeStamps.Add(DateTime.Now);
				
				// Example: with count 3 and timeframe 0.5, the third trigger within 30 minutes
				// makes the length 3 and falls through to DoAchieve, whose Restart empties the
				// list again.
				if(_timeStamps.Count != count) {
					return;
				}
			}
			
			DoAchieve();
		}
		
		void DoAchieve() {
			if(!canBeAchieved) {
				return;
			}
			
			timesAchieved++;
			
			Restart();
			Save();
		}
		
		// clear active tallies
		void Restart() {
			_timeStamps.Clear();
		}
		
		// remove all trigger timeframe timestamps that are no within range
		public void PurgeExpiredTimeStamps() {
			if(timeframe > 0.0f) {
				while(_timeStamps.Count > 0) {
					// Timestamps are appended in call order, so the oldest is at index 0 and the
					// loop stops at the first one still inside the window.
					if((float)(DateTime.Now - _timeStamps[0]).TotalHours > timeframe) {
						_timeStamps.RemoveAt(0);
					}
					else {
						break;
					}
				}
			}
		}
		
		string prefix { 
			get {
				return "achievement." + id;
			}
		}
		
		public void Save() {
			AchievementsManager.instance.store.Set<int>(prefix + ".timesAchieved", timesAchieved);
			if(persistent) {
				PurgeExpiredTimeStamps();
				string ts = string.Empty;
				// Stored as ticks, each followed by ';'; Load splits on ';' and drops the empty
				// piece after the last one.
				_timeStamps.ForEach(t => ts = ts + t.Ticks.ToString() + ";");
				AchievementsManager.instance.store.Set<string>(prefix + ".timeStamps", ts);
			}
		}
		
		public void Load() {
			// A missing key yields 0, so an achievement with no saved data starts unachieved.
			timesAchieved = AchievementsManager.instance.store.Get<int>(prefix + ".timesAchieved", 0);
			if(persistent) {
				_timeStamps.Clear();
				string timeStamps = AchievementsManager.instance.store.Get<string>(prefix + ".timeStamps", null);
				if(timeStamps!=null) {
					foreach(string ts in timeStamps.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) {
						long d;
						// An unparsable piece is skipped and the remaining timestamps still load.
						if(!long.TryParse(ts, out d)) {
							continue;
						}
						_timeStamps.Add(new DateTime(d));
					}
				}
			}
		}
	}
}
