/*
 * Plays and switches FMOD music using a lazily built singleton that fetches the game, map, street
 * and fast events from App.StaticGameData.FMODManager. Play restarts an event and Stop cues it
 * out. Update must be called regularly: it re-randomizes the game track whenever its timeline
 * wraps and drives fast music from the infinite-hearts timer. Fast music overlays the other
 * tracks, and the last non-fast type is remembered so that stopping fast music resumes it.
 */
using UnityEngine;

public class MusicController {

    public enum MusicType { Street, Map, Game, Fast, None }
    [FMODUnity.EventRef]
    public string game_music = "event:/Game_Music_Root";
    [FMODUnity.EventRef]
    public string map_music = "event:/Map_Music";
    [FMODUnity.EventRef]
    public string street_music = "event:/Street_Music";
    [FMODUnity.EventRef]
    public string fast_music = "event:/Game_Music_Fast";

    App.FMODManager.ParamEventInstance musicEv;
    App.FMODManager.ParamEventInstance streetMusicEv;
    App.FMODManager.ParamEventInstance mapMusicEv;
    App.FMODManager.ParamEventInstance fastMusicEv;

	static MusicController instance = null;

    /// <summary>
    /// The last non-fast type requested, which is replayed when fast music stops.
    /// </summary>
    MusicType musicTypeToProceedWith = MusicType.None;
    /// <summary>
    /// True once fast music has been stopped, so Update no longer drives its Speed and Play is no
    /// longer blocked.
    /// </summary>
    bool fastMusicStopTriggered = false;
    int lastTime = 0;

    public MusicController() {
        musicEv = App.StaticGameData.FMODManager.GetEvent(game_music);
       
        if (musicEv != null) {
            RandomizePosition();
            musicEv.SetParameter("DrumsOn", 0.0f);
        }

        mapMusicEv = App.StaticGameData.FMODManager.GetEvent(map_music);
        streetMusicEv = App.StaticGameData.FMODManager.GetEvent(street_music);
        fastMusicEv = App.StaticGameData.FMODManager.GetEvent(fast_music);
    }

    public static MusicController Get () {
        // Returns null while audio is disabled, so callers must check the result.
        if (instance == null && App.FMODManager.audioEnabled) {
            instance = new MusicController();
        }

        return instance;
	}

    public void SetProgess(int movesLeft, int movesTotal) {
        if (musicEv != null) {
            // This is the share of moves used: 10 total with 4 left gives 0.6.
            var ratio = (float)(movesTotal - movesLeft) / (float)movesTotal;
            musicEv.SetParameter("DrumsOn", ratio);
        }
    }

    public void Update () {
        if (musicEv == null) return;

        var timeLine = GetTimeline();
        // A smaller position than on the last call means the event looped, so a new random
        // GameStatus and Variation are picked.
        if (timeLine < lastTime) RandomizePosition();
        lastTime = timeLine;

        if (fastMusicEv != null && fastMusicEv.IsPlaying() && !fastMusicStopTriggered)
        {
            var fastHeartsMax = App.StaticGameData.baseGamePrefs.infiniteLivesDuration;
            var remainingInifiniteHearts = Game.InfiniteHeartsTimerController.Get().GetRemainingInifiniteHeartsDuration();
            // Speed grows as the timer runs out: a maximum of 600 with 150 remaining gives 0.75.
            fastMusicEv.SetParameter("Speed", 1.0f - (float)remainingInifiniteHearts/ fastHeartsMax);

            // When the mode ends, Stop hands playback back to the remembered track.
            if (!Game.InfiniteHeartsTimerController.Get().InfiniteHeartsModeOn())
            {
                Stop(MusicType.Fast);
            }
        }
    }

    void RandomizePosition() {
        if (musicEv != null) {
            musicEv.SetParameter("GameStatus", Random.Range(0.0f, 1.0f));
            musicEv.SetParameter("Variation", Random.Range(0.0f, 1.0f));
        }
    }

    public int GetTimeline() {
        // Stays -1 when there is no event instance.
        var timeLine = -1;

        if (musicEv != null && musicEv.eventInstance != null) {
            musicEv.eventInstance.getTimelinePosition(out timeLine);
        }

        return timeLine;
    }

    public void Play(MusicType type = MusicType.Game, bool forceStart = false) {
        if (type != MusicType.Fast)
            musicTypeToProceedWith = type;

        // While fast music plays and has not been stopped, other requests only record their type;
        // forceStart bypasses this.
        if (fastMusicEv.IsPlaying() && !fastMusicStopTriggered && !forceStart)
            return;
        switch (type){

            case MusicType.Game:
                if (musicEv != null) {
                    musicEv.Stop(true);
                    // Game music restarts through DelayEventStart with 0.1 rather than through
                    // Start.
                    musicEv.DelayEventStart(0.1f);
                }
                break;
            case MusicType.Map:
                if (mapMusicEv != null) {
                    mapMusicEv.Stop(true);
                    mapMusicEv.Start();
                }

                break;

            case MusicType.Street:
                if (streetMusicEv != null)
                {
                    streetMusicEv.Stop(true);
                    streetMusicEv.Start();
                }
                break;
            case MusicType.Fast:
                if (fastMusicEv != null)
                {
                    fastMusicStopTriggered = false;
                    fastMusicEv.Stop(true);
                    // Speed starts at 0, and Update raises it afterwards.
                    fastMusicEv.SetParameter("Speed", 0.0f);
                    fastMusicEv.Start();
                }
                break;
        }
    }

    public void Stop(MusicType type = MusicType.Game) {
        switch (type)
        {

            case MusicType.Game:
                // Playing events are cued with TriggerCue instead of being stopped outright.
                if (musicEv != null && musicEv.IsPlaying())
                {
                    musicEv.TriggerCue();
                }
                break;
            case MusicType.Map:
                if (mapMusicEv != null && mapMusicEv.IsPlaying())
                {
                    mapMusicEv.TriggerCue();
                }
                break;

            case MusicType.Street:
                if (streetMusicEv != null && streetMusicEv.IsPlaying())
                {
                    streetMusicEv.TriggerCue();
                }
                break;
            case MusicType.Fast:
                if (fastMusicEv != null && fastMusicEv.IsPlaying())
                {
                    fastMusicEv.TriggerCue();
                }
                // Forced so that the fast-music guard in Play does not block resuming while fast
                // music may still report playing; with None, nothing restarts.
                Play(musicTypeToProceedWith, true);
                // Set after Play, since Play does not reset it here: the remembered type is never
                // Fast.
                fastMusicStopTriggered = true;
                break;
        }
    }
}
