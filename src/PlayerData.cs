using UnityEngine;
using System;

/// <summary>
/// Plain singleton holding lives, stage, experience and the life-refill timer. One life refills
/// every 720 seconds (12 minutes), up to 5.
/// </summary>
public class PlayerData {

	static PlayerData pd = null;
	static public PlayerData GetInstance() {
		if ( pd == null )
			pd = new PlayerData();
		return pd;
	}

	private const string MAXLIVES = "FULL";

	public int itemCount;
	public int stage = 1;
	public int lastStageCleared = -1;
	public string language = "0";
	public int hp = 5;			//	lives 
	public long timeWhenServe;		//	remained time for refilling lives
	public int exp;
	public long refreshLeftSecs;	//	remained time for refreshing
	public int myRank7;
	public int bestScore7;
	public string playTime;
	public string m_name;
	
	public float GetExpPercent() {
		float per;
		// ConstantObj.LEVEL_EXIT must hold an entry for every stage below 100.
		if ( stage < 100 )
			per = (float)exp / ConstantObj.LEVEL_EXIT[stage];
		else
			per = 1;	//	already 5 star
		return per;
	}

	/// <summary>
	/// With hp 2 and 100 s left on the current timer, refreshLeftSecs becomes 100 + 720*2 = 1540.
	/// </summary>
	public void ComputeLeftSeconds() {
		if ( hp >= 5 ) {
			refreshLeftSecs = 0;
			return;
		}
		
		DateTime currTime = DateTime.Now;
		DateTime futTime = DateTime.FromBinary(timeWhenServe);
		TimeSpan sub = futTime - currTime;
		// A remaining time below zero is kept as is; only exactly zero is replaced by full refill
		// times.
		long remainSecs = (long)sub.TotalSeconds;
		if ( remainSecs > 0 )
			remainSecs += 720 * (5 - hp - 1);
		else if ( remainSecs == 0 )
			remainSecs = 720 * (5 - hp);
		
		refreshLeftSecs = remainSecs;
	}

	//	Return value
	//	false	- just decrease the life count
	//	true	- set timer as well
	public bool DecreaseLives() {
		if ( hp > 0 ) {
			--hp;
			// The timer starts only when dropping from full (5) to 4. Lower counts keep the timer
			// that is already running.
			if ( hp == 4 ) {
				DateTime currDateTime = DateTime.Now;
				currDateTime = currDateTime.AddSeconds(720);
				timeWhenServe = currDateTime.ToBinary();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adding lives can push hp above 5; a full count clears the refill timer.
	/// </summary>
	public void AddLives(int cnt) {
		hp += cnt;
		if ( hp >= 5 )
			timeWhenServe = 0;
	}

	//	Return Value
	//	false	- only show remained time
	//	true	- Pop-up
	public bool CheckLife( ref string leftTime ) {
		// A timeWhenServe of 0 means no refill timer is running.
		if ( timeWhenServe == 0 ) {
			//	if it was not full life and no timer then set timer
			if ( hp < 5 ) {
				DateTime basDateTime = DateTime.Now;
				basDateTime = basDateTime.AddSeconds(720);
				
				timeWhenServe = basDateTime.ToBinary();
				DateTime futDateTime = DateTime.FromBinary(timeWhenServe);
				
				leftTime = GetRemainedTimeString(futDateTime, DateTime.Now);
				
				return true;								//	just show string
			} else {
				//	this is for the case of making timer empty
				leftTime = MAXLIVES;
				
				return false;										//	It's already full of life so mustn't pop-up
			}
		}

		DateTime cTime = DateTime.Now;
		DateTime fTime = DateTime.FromBinary(timeWhenServe);
		if ( cTime >= fTime ) {
			
			// Grants one life for each whole 720-second period that has passed while the app was
			// away, stopping at 5.
			while ( cTime >= fTime )
			{
				if ( hp >= 5 )
					break;
				
				fTime = fTime.AddSeconds(720);
				++hp;
			}

			if ( hp >= 5 ) {
				timeWhenServe = 0;
				leftTime = MAXLIVES;
			} else {
				timeWhenServe = fTime.ToBinary();
				leftTime = GetRemainedTimeString(fTime, cTime);
			}
			
			return true;
		}

		leftTime = GetRemainedTimeString(fTime, cTime);

		return false;										//	just show string
	}

	string GetRemainedTimeString( DateTime fTime, DateTime cTime )
	{
		TimeSpan ts = fTime - cTime;
		double totalSecs = ts.TotalSeconds;
		// Negative spans give negative minutes and seconds; no clamping is done.
		int minutes = (int)totalSecs/60;
		int seconds = (int)totalSecs%60;
		return minutes.ToString("0") + ":" + seconds.ToString("00"); 
	}
}
