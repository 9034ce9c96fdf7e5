/*
 * Averages frames per second over one-second windows of real time. Update must be called once per
 * frame, and FPS stays 0 until the first window closes. Timing uses Time.realtimeSinceStartup, so
 * time scale has no effect.
 */
using UnityEngine;

namespace Assets.Plugins.Common {
    class FpsCounter {
        private float _updateInterval = 1.0f;
        private float _timeLeft;
        private float _lastSample;
        private float _fps = 0.0f;
        private float _minFPS = 60.0f;
        private float _maxFPS = 0.0f;

        private float _accum = 0; // FPS accumulated over the interval
        private float _frames = 0; // Frames drawn over the interval
        private int _slow = 0;
        private int _fast = 0;

        public float FPS {
            get {
                return _fps;
            }
        }

        public FpsCounter() {
            Reset();
        }

        public void Reset() {
            _updateInterval = 1.0f;
            _lastSample = 0.0f;
            _fps = 0.0f;
            _minFPS = 60.0f;
            _maxFPS = 0.0f;

            _accum = 0; // FPS accumulated over the interval
            _frames = 0; // Frames drawn over the interval
            _slow = 0;
            _fast = 0;

            _timeLeft = _updateInterval;
            _lastSample = Time.realtimeSinceStartup;
        }

        public void Update() {
            var time = Time.realtimeSinceStartup;
            var deltaTime = time - _lastSample;
            _lastSample = time;

            _timeLeft -= deltaTime;

            // The rate is taken per frame and then averaged. Frames of 0.01 s and 0.03 s give 100
            // and 33.3, whose mean is 66.7, whereas two frames in 0.04 s would be 50.
            var fps = 1/deltaTime;
            _accum += fps;
            _minFPS = Mathf.Min(_minFPS, fps);
            _maxFPS = Mathf.Max(_maxFPS, fps);
            _frames++;

            // Slow (below 29) and fast (above 69) frames, like min and max, count only within the
            // current window and are cleared when it closes.
            if (fps < 29) {
                _slow++;
            }
            if (fps > 69) {
                _fast++;
            }

            // The window closes on the first frame at or past one second, and overshoot is not
            // carried into the next window.
            if (_timeLeft <= 0.0) {
                _fps = _accum/(_frames);
                _timeLeft = _updateInterval;
                _accum = 0.0F;
                _frames = 0;
                _minFPS = 60;
                _maxFPS = 0;
                _slow = 0;
                _fast = 0;
            }
        }
    }

}
