/*
 * Shows a performance and session readout in a label, for admin users only. Each frame it measures
 * the real time since the previous frame, turns it into an instantaneous frame rate and adds that
 * to per-interval totals. Once per interval it writes the mean, minimum and maximum rate, the slow
 * and fast frame counts and several game and session values, then resets the totals. A logged-in
 * non-admin user causes the component's object to be destroyed.
 */
using System;
using Assets.Plugins.Common;
using UnityEngine;

public class UIFPS : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares it; once an admin sets it true it is not set back to false
    /// here.
    /// </summary>
    public static bool Enabled = false;

    public UILabel FpsLabel;

    /// <summary>
    /// Length in seconds of each reporting window; Start and each reset reload _timeLeft from it.
    /// </summary>
    private float _updateInterval = 1.0f;

    private float _accum; // FPS accumulated over the interval

    private float _frames; // Frames drawn over the interval

    private float _timeLeft; // Left time for current interval

    private float _fps;

    /// <summary>
    /// Starts at 60, so the reported minimum never exceeds 60 even when every frame runs faster.
    /// </summary>
    private float _minFPS = 60f;

    private float _lastSample;

    private float _maxFPS;

    /// <summary>
    /// Counts frames under 29 fps; _fast counts frames over 69 fps, and both are cleared each
    /// interval.
    /// </summary>
    private int _slow;

    private int _fast;

    #region Monobehaviour

    private void Start()
    {
        this._timeLeft = this._updateInterval;
        this._lastSample = Time.realtimeSinceStartup;
        this.FpsLabel.text = string.Empty;
    }

    private void Update()
    {
        // Waits until a user id exists, then either enables the readout for an admin or removes
        // the object for anyone else.
        if (Enabled == false && ModelGame.I.AuthServer.UserId != null)
        {
            if (ModelGame.I.AuthServer.IsAdmin)
            {
                Enabled = true;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        if ( Enabled == false)
        {
            this.FpsLabel.text = string.Empty;
            return;
        }

        // Real time is used, so Time.timeScale does not change the measured rates.
        var now = Time.realtimeSinceStartup;

        var delta = now - this._lastSample;
        this._lastSample = now;
        
        this._timeLeft -= delta;

        // A frame that took 0.02 s gives 50 fps.
        var fps = 1f / delta;
        this._accum += fps;

        this._minFPS = Mathf.Min(this._minFPS, fps);
        this._maxFPS = Mathf.Max(this._maxFPS, fps);

        this._frames++;

        if (fps < 29)
        {
            this._slow++;
        }

        if (fps > 69)
        {
            this._fast++;
        }

        // Interval ended - update GUI text and start new interval
        if (this._timeLeft <= 0.0)
        {
            // Mean of the per-frame rates, not frames divided by elapsed time: frames of 0.02 s
            // and 0.04 s give (50 + 25) / 2 = 37.5.
            this._fps = this._accum / this._frames;
            this.FpsLabel.text = string.Format("{0} min: {1} max: {2} s:{3} f:{4} c:{5}", this._fps.ToString("f1"), this._minFPS.ToString("f1"), this._maxFPS.ToString("f1"), this._slow, this._fast, this._frames);
            if (ModelGame.I != null && ModelGame.I.Player != null)
            {
                this.FpsLabel.text += " exp: " + ModelGame.I.Player.Experience.CurrentValue;
            }

            if (ModelGame.I != null && ModelGame.I.AuthServer != null)
            {
                this.FpsLabel.text += " auth: " + ModelGame.I.AuthServer.State;
            }
            if (ModelGame.Pathes != null)
            {
                this.FpsLabel.text += " pvpurl=" + ModelGame.Pathes.PVPUrlRoot;
            }

            this.FpsLabel.text += " mc=" + UnityApi._metricsCounter;
            this.FpsLabel.text += "\n";

            if (ModelGame.I != null && ModelGame.I.Client != null)
            {
                this.FpsLabel.text += "userID: " + ModelGame.I.Client.UserId;
            }
            this.FpsLabel.text += " Ver: " + UnityApi.BuildVersion;

            this.FpsLabel.text += "\ndpi=" + Screen.dpi;
            this.FpsLabel.text += " UIScale=" + UICamera.Scale;


            if (UICamera.currentCamera != null)
                this.FpsLabel.text += " OrthoSize=" + UICamera.currentCamera.orthographicSize;


            // All counters restart, so each line describes only the last window.
            this._timeLeft = this._updateInterval;
            this._accum = 0.0f;
            this._frames = 0;

            this._minFPS = 60f;
            this._maxFPS = 0f;
            this._slow = 0;
            this._fast = 0;

            var timings = "\n";
            if (ModelGame.I != null)
            {
                // Both values are rounded to whole seconds.
                timings += "UNTILSAVE: " + Math.Round(ModelGame.I.SecondsUntilAutosaveLeft);
                timings += " LASTSAVE: " + Math.Round(Time.time - ModelGame.I.LastSaveTime);
            }

            this.FpsLabel.text += timings;
        }
    }

    #endregion
}
