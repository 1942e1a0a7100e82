namespace BetterInfoUI.Common
{
    /// <summary>
    /// Monitors server frame performance and classifies frames by their delay.
    /// </summary>
    public struct FrameMonitor
    {
        private readonly long _minExpectedFrameTimeMs; // target frame time based on min expected FPS

        // Time tracking
        private long _lastFrameTimeMs;
        private long _frameStartTimeMs;

        // Performance counters
        private long _totalDelayMs;
        private int _delayedFrameCount;
        private long _maxDelayMs;
        private long _recentDelaySum;
        private int _recentFrameCount;

        // Thresholds for different performance levels
        private readonly long _lagThresholdMs;
        private readonly long _criticalLagThresholdMs;

        private readonly CircularBuffer<long> _frameTimings;

        public FrameMonitor(long lagThresholdMs = 75, long criticalLagThresholdMs = 150, float minExpectedFPS = 20f)
        {
            // With the default 20 FPS this is 50 ms; a value of zero FPS would divide to infinity
            // before the cast.
            _minExpectedFrameTimeMs = (long)(1000.0 / minExpectedFPS);
            _lagThresholdMs = lagThresholdMs;
            _criticalLagThresholdMs = criticalLagThresholdMs;
            _frameTimings = new CircularBuffer<long>(100); // store last 100 frames
            _lastFrameTimeMs = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Starting both times at construction makes the first frame's delay measure from when
            // the monitor was created.
            _frameStartTimeMs = _lastFrameTimeMs;
            _totalDelayMs = 0;
            _delayedFrameCount = 0;
            _maxDelayMs = 0;
            _recentDelaySum = 0;
            _recentFrameCount = 0;
        }

        /// <summary>
        /// Marks the start of a new frame for timing purposes.
        /// </summary>
        public void StartFrame()
        {
            _frameStartTimeMs = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Marks the end of the current frame and calculates performance metrics.
        /// </summary>
        public FramePerformanceData EndFrame()
        {
            long currentTime = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Frame time spans StartFrame to EndFrame, while the delay below spans the previous
            // EndFrame to this one.
            long frameTime = currentTime - _frameStartTimeMs;
            long timeSinceLastFrame = currentTime - _lastFrameTimeMs;

            // Calculate delay relative to target threshold
            long delayDifference = timeSinceLastFrame - _minExpectedFrameTimeMs;
            FrameType frameType = FrameType.Normal;
            if (delayDifference > _criticalLagThresholdMs) frameType = FrameType.CriticalLag;
            else if (delayDifference > _lagThresholdMs) frameType = FrameType.Lag;
            // Statistics see the raw difference, which can be negative for fast frames; only
            // delayed frames feed the totals.
            UpdateStatistics(delayDifference, frameType != FrameType.Normal);

            _frameTimings.Add(frameTime);

            // Calculate average frame time
            double averageFrameTime = CalculateAverageFrameTime();

            // Calculate recent average delay
            double recentAverageDelay = CalculateRecentAverageDelay();

            var performanceData = new FramePerformanceData(
                frameTime,
                timeSinceLastFrame,
                _minExpectedFrameTimeMs,
                System.Math.Max(0, delayDifference),
                frameType,
                averageFrameTime,
                recentAverageDelay
            );

            // Updated last so every measurement above uses the previous frame's end time.
            _lastFrameTimeMs = currentTime;
            return performanceData;
        }

        private void UpdateStatistics(long delayDifference, bool isDelayed)
        {
            if (isDelayed)
            {
                _delayedFrameCount++;
                _totalDelayMs += delayDifference;
                _maxDelayMs = System.Math.Max(_maxDelayMs, delayDifference);
            }

            // Track recent performance (exponential moving average using _recentDelaySum)
            _recentDelaySum += System.Math.Max(0, delayDifference);
            _recentFrameCount++;

            // Decay old data periodically
            if (_recentFrameCount > 60)
            {
                // Halving the sum and resetting the count to 30 keeps the average the same while
                // giving older frames less weight; after 61 frames summing 610 ms, 305 over 30
                // still gives about 10 ms.
                _recentDelaySum = _recentDelaySum / 2;
                _recentFrameCount = 30;
            }
        }

        private readonly double CalculateAverageFrameTime()
        {
            // With no samples yet, the target frame time stands in for the average.
            if (_frameTimings.Count == 0) return _minExpectedFrameTimeMs;
            long sum = 0;
            for (int i = 0; i < _frameTimings.Count; i++)
                sum += _frameTimings[i];
            return (double)sum / _frameTimings.Count;
        }

        private readonly double CalculateRecentAverageDelay()
        {
            if (_recentFrameCount <= 0) return 0.0;
            return (double)_recentDelaySum / _recentFrameCount;
        }

        /// <summary>
        /// Gets current performance statistics and recommendations.
        /// </summary>
        public readonly ServerPerformanceStats GetPerformanceStats()
        {
            var stats = new ServerPerformanceStats();
            stats.TotalDelayMs = _totalDelayMs;
            stats.DelayedFrameCount = _delayedFrameCount;
            stats.MaxDelayMs = _maxDelayMs;
            stats.AverageDelayMs = _delayedFrameCount > 0 ? (double)_totalDelayMs / _delayedFrameCount : 0.0;
            stats.RecentAverageDelayMs = CalculateRecentAverageDelay();
            stats.AverageFrameTimeMs = CalculateAverageFrameTime();
            stats.MinExpectedFrameTimeMs = _minExpectedFrameTimeMs;
            stats.LagThresholdMs = _lagThresholdMs;
            stats.CriticalLagThresholdMs = _criticalLagThresholdMs;
            stats.FrameTimingsCount = _frameTimings.Count;
            return stats;
        }
    }

    /// <summary>
    /// Contains performance measurements for a single server frame
    /// </summary>
    public readonly struct FramePerformanceData
    {
        /// <summary>
        /// Gets the actual time taken to process the frame (in milliseconds)
        /// </summary>
        public long FrameTime { get; }

        /// <summary>
        /// Gets the time elapsed since the last frame started (in milliseconds)
        /// </summary>
        public long TimeSinceLastFrame { get; }

        /// <summary>
        /// Gets the target frame time based on configured minimum expected FPS (in milliseconds)
        /// </summary>
        public long MinExpectedFrameTime { get; }

        /// <summary>
        /// Gets the calculated delay amount (difference between target and actual time)
        /// </summary>
        public long DelayMs { get; }

        /// <summary>
        /// Gets the frame performance classification
        /// </summary>
        public FrameType Type { get; }

        /// <summary>
        /// Gets the running average of recent frame times
        /// </summary>
        public double AverageFrameTime { get; }

        /// <summary>
        /// Gets the exponential moving average of recent delays
        /// </summary>
        public double RecentAverageDelay { get; }

        /// <summary>
        /// Creates a new instance of FramePerformanceData
        /// </summary>
        public FramePerformanceData(
            long frameTime,
            long timeSinceLastFrame,
            long minExpectedFrameTime,
            long delayMs,
            FrameType type,
            double averageFrameTime,
            double recentAverageDelay)
        {
            FrameTime = frameTime;
            TimeSinceLastFrame = timeSinceLastFrame;
            MinExpectedFrameTime = minExpectedFrameTime;
            DelayMs = delayMs;
            Type = type;
            AverageFrameTime = averageFrameTime;
            RecentAverageDelay = recentAverageDelay;
        }
    }

    /// <summary>
    /// Provides statistics about server frame performance and delay patterns
    /// </summary>
    public struct ServerPerformanceStats
    {
        /// <summary>
        /// Gets the total cumulative delay time in milliseconds
        /// </summary>
        public long TotalDelayMs { get; set; }

        /// <summary>
        /// Gets the number of frames that experienced delays
        /// </summary>
        public int DelayedFrameCount { get; set; }

        /// <summary>
        /// Gets the maximum individual frame delay recorded in milliseconds
        /// </summary>
        public long MaxDelayMs { get; set; }

        /// <summary>
        /// Gets the average delay time per delayed frame in milliseconds
        /// </summary>
        public double AverageDelayMs { get; set; }

        /// <summary>
        /// Gets the exponential moving average of recent delays in milliseconds
        /// </summary>
        public double RecentAverageDelayMs { get; set; }

        /// <summary>
        /// Gets the average frame processing time in milliseconds
        /// </summary>
        public double AverageFrameTimeMs { get; set; }

        /// <summary>
        /// Gets the target frame time based on minimum expected FPS
        /// </summary>
        public long MinExpectedFrameTimeMs { get; set; }

        /// <summary>
        /// Gets the threshold for general lag detection in milliseconds
        /// </summary>
        public long LagThresholdMs { get; set; }

        /// <summary>
        /// Gets the threshold for critical lag detection in milliseconds
        /// </summary>
        public long CriticalLagThresholdMs { get; set; }

        /// <summary>
        /// Gets the number of frame timing samples collected
        /// </summary>
        public int FrameTimingsCount { get; set; }

        /// <summary>
        /// Returns a string representation of the server performance statistics
        /// </summary>
        /// <returns>A formatted string containing key performance metrics</returns>
        public override string ToString()
        {
            return $"Delays: {DelayedFrameCount} frames, Avg: {AverageDelayMs:F2}ms, " +
                   $"Recent: {RecentAverageDelayMs:F2}ms, Max: {MaxDelayMs}ms, " +
                   $"Frame Time: {AverageFrameTimeMs:F2}ms (MinExpectedFrameTime: {MinExpectedFrameTimeMs}ms)";
        }
    }
}
