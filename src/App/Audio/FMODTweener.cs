/*
 * A Tweener that starts a named FMOD event from StaticGameData.FMODManager and, as the tween runs,
 * moves one event parameter from origin to destination along the easing curve. The single-argument
 * constructor sets zero duration and no parameter, so on its own it only starts the event.
 */
using Util;
using Util.Tweens;

namespace App.Audio
{
    using UnityEngine;

public class FMODTweener : Tweener
{
    string eventName;
    string paramName;
    float origin;
    float destination = 1.0f;
    FMODManager.ParamEventInstance eventInstance;

    public FMODTweener(string eventName)
    {
        this.eventName = eventName;
        // The event is looked up once at construction; if it is null, Start logs a warning and
        // parameter updates are skipped.
        this.eventInstance = StaticGameData.FMODManager.GetEvent(eventName);
        duration = 0.0f;
    }

    public FMODTweener(string eventName, string paramName, float origin = 0.0f, float destination = 1.0f)
        : this(eventName)
        {
            this.paramName = paramName;
            this.origin = origin;
            this.destination = destination;
        }

        public override void Start()
        {
            base.Start();
            if (eventInstance != null)
            {
                eventInstance.Start();
            }
            else
            {
                Debug.LogWarning("Sound file: " + this.eventName + " not found!");
            }
        }

    protected override void PerformEasing(float t)
    {
        // The tween progress is clamped into [0, 1], eased, then interpolated from origin to
        // destination.
        t = Mathf.Clamp01(t);
        t = EaseValue(t, this.easingCurve);
        // Unclamped lerp. Example: origin 0.2, destination 1 and eased t 0.5 give 0.6.
        t = GameMath.LerpWithoutClamping(origin, destination, t);
        if (eventInstance != null && paramName != null)
        {
            eventInstance.SetParameter(paramName, t);
        }
    }
}
}
