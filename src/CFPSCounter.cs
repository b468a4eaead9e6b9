/*
 * Keeps a rolling window of the last 64 frame times and reports three values from it: a smoothed
 * average FPS, the matching frame time in milliseconds, and the lowest average seen after the
 * first four seconds of run time. The ordered-init hooks run the singleton setup and teardown.
 * Readers poll the properties, which hold whatever the latest Update computed.
 */
using UnityEngine;

public class CFPSCounter : CSingleton<CFPSCounter>, IOrderlyInitialized
{
    private const int NUM_SAMPLES = 64;
    /// <summary>
    /// This is 1/64, so the average is a multiply instead of a divide; it must change together with
    /// NUM_SAMPLES.
    /// </summary>
    private const double NUM_SAMPLES_RECIP = 0.015625;

    int m_SampleCounter;
    double m_SampleSum;
    int m_Fps;
    int m_FpsLowest;
    float _smoothedFrameMs;

    float[] m_Samples = new float[NUM_SAMPLES];

    void IOrderlyInitialized.OIAwake()
    {
        SingletonInit(this, true, true);
    }

    void IOrderlyInitialized.OIDestroy()
    {
        SingletonDestroy();
    }

    private void Update()
    {
        // Paused frames are skipped because Time.deltaTime is then zero and would drag the average
        // toward zero.
        if (Time.timeScale > 0)
        {
            //Sample counters
            m_SampleSum -= m_Samples[m_SampleCounter];
            // The running sum drops the oldest slot before overwriting it, so it always equals the
            // buffer total; during the first 64 frames the unused slots are zero, so the average
            // time reads low and FPS reads high.
            m_Samples[m_SampleCounter++] = Time.deltaTime;
            m_SampleSum += Time.deltaTime;

            if (m_SampleCounter >= NUM_SAMPLES)
                m_SampleCounter = 0;

            // At a steady 1/60 s per frame, avgTime is about 0.01667, giving m_Fps of about 60
            // after truncation to int and a smoothed frame time of about 16.67 ms.
            double avgTime = m_SampleSum * NUM_SAMPLES_RECIP;
            m_Fps = (int)(1.0/avgTime);
            _smoothedFrameMs = (float) (1000.0*avgTime);

            //Set FPS lowest value
            if (Time.realtimeSinceStartup > 4.0f)
            {
                //not in first seconds of app run - to prevent collecting values 
                //sometimes significantly low caused by loading etc.

                if ((m_Fps < m_FpsLowest) || (m_FpsLowest == 0)) // -> is lowest
                    m_FpsLowest = m_Fps;
            }
        }
    }

    public float frameMsSmoothed { get { return _smoothedFrameMs; } }
    public int fpsAverage { get { return m_Fps; } }
    public int fpsLowest { get { return m_FpsLowest; } }
}
