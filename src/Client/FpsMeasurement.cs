/*
 * Estimates frames per second from calls to Measurement, one call per frame. Frames are counted
 * until at least a second has passed. The rate for that window is then stored in a queue holding
 * up to ten values. Fps is the mean of the newest Sampling values, and it stays -1 until the first
 * window closes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace TelraDex.Client
{
    public class FpsMeasurement
    {
        private Queue<decimal> _frameCountQueue = new Queue<decimal>(10);
        private Stopwatch _sw = new Stopwatch();
        private decimal _fps = -1;
        private decimal _counter = 0;

        public FpsMeasurement()
        {
            Sampling = 5;
        }

        public long Sampling { get; set; }
        public decimal Fps => _fps;

        /// <summary>
        /// The first call after construction or Reset only starts the clock and counts that frame.
        /// It returns the previous Fps, which is -1 after Reset.
        /// </summary>
        public decimal Measurement()
        {
            if (_sw.IsRunning == false)
            {
                _sw.Start();
                _counter = 0;
                _counter++;
                return _fps;
            }
            _counter++;

            var elapsedTime = _sw.ElapsedMilliseconds;

            if (elapsedTime >= 1000)
            {
                if (_frameCountQueue.Count == 10)
                {
                    _frameCountQueue.Dequeue();
                }
                // Dividing the frame count by the real elapsed time corrects for overshoot past
                // one second. For example, 31 frames in 1250 ms gives 31 / 1.25 = 24.8.
                var time = elapsedTime / 1000.0m;
                _frameCountQueue.Enqueue(_counter / time);

                // This keeps only the entries whose index is at least Count - Sampling. With 10
                // entries and Sampling 5, that is indices 5 to 9. With 3 entries the bound is
                // negative, so all of them are averaged.
                _fps = _frameCountQueue.Select((elm, i) => new { fps = elm, index = i }).Where(elm => elm.index >= _frameCountQueue.Count - Sampling).Select(elm => elm.fps).Average();
                _counter = 0;

                _sw.Restart();
            }
            return _fps;
        }

        public void Reset()
        {
            _sw.Stop();
            _frameCountQueue.Clear();
            _fps = -1;
        }
    }
}
