/*
 * Backoff timer for rewarded ads, stored as JSON in the game's settings strings. Time marks the
 * last step and Delay holds the current wait in seconds. Each watched ad doubles the wait before
 * the next one, up to a cap, and 30 minutes after Time the timer resets to zero. Save writes Time
 * as a Unix timestamp in ConvertedTime, and Load rebuilds Time from it.
 */
using UnityEngine;
using System;
using DriftwoodIsland.Data;

public class RewardData {

    public DateTime Time;
	public double ConvertedTime;
    public float Delay;
    private float _startSeconds, _multiplier, _scale, _wait;

    private bool isInitialized;
    public bool IsInitialized {
        get { return isInitialized; }
    }

    public void Init() {
        _startSeconds = 15; //sekund
        _multiplier = 2f;	
        _scale = 4;
        _wait = 1800f;		//czas na reset spamu

        Delay = 0;
        Time = Hourglass.ProjectedNow;		//czas od kiedy przestali spamic i oczekujemy na reset

        CleanUp();
        // Load runs after the defaults are set, so a saved Delay and time replace them.
        Load();

        isInitialized = true;
    }
    public void UpdateSettings () {
    }
    
    
    
    private void CleanUp() {
        //remove 'old' settings key if exists
        if (Collection.GameData.Settings.Strings.ContainsKey("rewards")) {
            Collection.GameData.Settings.Strings.Remove("rewards");
        }
    }
        
    public void Save() {
		ConvertedTime = Hourglass.ConvertToUnixTimestamp(Time);
        // Private fields stay out of the JSON, so the tuning values always come from Init.
        string json = JsonUtility.ToJson(this);
        if (Collection.GameData.Settings.Strings.ContainsKey("rewardData")) {
            Collection.GameData.Settings.Strings["rewardData"] = json;
        }
        else {
            Collection.GameData.Settings.Strings.Add("rewardData", json);
        }
    }

    public void Load() {
        string json;
        if (Collection.GameData.Settings.Strings.TryGetValue("rewardData", out json)) {
            JsonUtility.FromJsonOverwrite(json, this);
            Time = Hourglass.ConvertFromUnixTimestamp(ConvertedTime);

        }
    }

    public void NextDelay() {
        // The cap is 15 × 2^4 = 240 s. Starting from 0, the delay doubles to 0 and is raised to
        // 15, then becomes 30, 60, 120 and 240, and stays at 240.
        Delay *= _multiplier;
        Delay = Mathf.Min(Delay, _startSeconds * Mathf.Pow(_multiplier, _scale));
        Delay = Mathf.Max(Delay, _startSeconds);

        Time = Hourglass.ProjectedNow;
        Save();
    }


    public bool CanShowAd {
        get {
            // With Delay at 0, this is true as soon as Time is not in the future.
            return Time.Add(TimeSpan.FromSeconds(Delay)) <= Hourglass.ProjectedNow;
        }

    }
    public void TryToReset() {
        // Resets once 1800 s have passed since Time, for example 30 minutes after the last ad
        // click.
        if (Time.Add(TimeSpan.FromSeconds(_wait)) <= Hourglass.ProjectedNow) {
            Reset();
        }
    }


    private void Reset() {
        //dostalimisie po dlugim czasic spamu, zeruj timery
        Delay = 0;
        Time = Hourglass.ProjectedNow;
        Save();
        // Init reloads what Save just wrote, so the zeroed state survives the reload.
        Init();
    }

    public string State {
        get {
            string state = "no ads from supersonic";
            if (AdsManager.instance.IsVideoAvailable == true) {
                // The int cast truncates toward zero, so anything within a second either side
                // shows as 0. A negative value means the moment has passed.
                double wait = (int)Time.Add(TimeSpan.FromSeconds(_wait)).Subtract(Hourglass.ProjectedNow).TotalSeconds;
                double delay = (int)Time.Add(TimeSpan.FromSeconds(Delay)).Subtract(Hourglass.ProjectedNow).TotalSeconds;
                string waitState = (wait < 0 ? "timer did reset!" : string.Format("timer reset:{0} sec", wait));                
                string delayState = (delay < 0 ? "ad ready" : string.Format("next ad:{0} sec", delay));                
                state = string.Format("{0}\n{1}", waitState, delayState);
            }            
            return state;
        }
    }
}
