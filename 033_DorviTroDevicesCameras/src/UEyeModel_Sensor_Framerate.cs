using System.Diagnostics;
using System.Drawing;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Model kamery uEye
    /// </summary>
    public class UEyeModel
    {
        /// <summary>
        /// model
        /// </summary>
        string model;
        /// <summary>
        /// identifikačné číslo
        /// </summary>
        int camId;
        /// <summary>
        /// konštruktor triedy UEyeModel
        /// </summary>
        /// <param name="modelName"></param>
        public UEyeModel(string modelName)
        {
            model = modelName;
            // The id stays -1 until a caller assigns it through CamId.
            camId = -1;
        }
        /// <summary>
        /// vráti model kamery
        /// </summary>
        public string Model
        {
            get
            {
                return model;
            }
        }
        /// <summary>
        /// vráti aj nastaví identifikačné číslo
        /// </summary>
        public int CamId
        {
            get
            {
                return camId;
            }
            set
            {
                camId = value;
            }
        }
        /// <summary>
        /// vráti model ako reťazec
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return model;
        }

    }

    /// <summary>
    /// Typ senzoru uEye
    /// </summary>
    public class UEyeSensor
    {
        /// <summary>
        /// senzor kamery
        /// </summary>
        string sensorName;
        /// <summary>
        /// zorné pole
        /// </summary>
        Size imageSize;
        /// <summary>
        /// konštruktor triedy UEyeSensor
        /// </summary>
        /// <param name="sensorName"></param>
        /// <param name="imageSize"></param>
        public UEyeSensor(string sensorName, Size imageSize)
        {
            this.sensorName = sensorName;
            this.imageSize = imageSize;
        }
        /// <summary>
        /// vráti názov senzora
        /// </summary>
        public string Sensorname
        {
            get { return sensorName; }
        }
        /// <summary>
        /// vráti veľkosť zorného poľa
        /// </summary>
        public Size ImageSize
        {
            get { return imageSize; }
        }
    }

    /// <summary>
    /// Meranie framerateu
    /// </summary>
    public class SFramerateMeasurement
    {
        /// <summary>
        /// počítadlo framov
        /// </summary>
        public int framesCount;
        /// <summary>
        /// stopky
        /// </summary>
        private Stopwatch stopwatch;
        /// <summary>
        /// značka určujúca začiatok stacionárného merania 
        /// </summary>
        private bool stopwatchStarted;
        /// <summary>
        /// pole merania
        /// </summary>
        private int[] framesMeasured;
        /// <summary>
        /// index
        /// </summary>
        private int framesIndex;
        /// <summary>
        /// rýchlosť preberaná z kamery
        /// </summary>
        private double framerateUEye;
        /// <summary>
        /// konštruktor triedy SFramerateMeasurement
        /// </summary>
        /// <param name="length">dĺžka výpočtu pre framerate</param>
        public SFramerateMeasurement(int length)
        {
            // length is the number of stored frame intervals and must be at least 1. Otherwise
            // IncreaseFrameCount throws on its second call, and a negative length throws here.
            this.initialize(length);
        }
        /// <summary>
        /// konštruktor triedy SFramerateMeasurement
        /// </summary>
        public SFramerateMeasurement()
        {
            this.initialize(10);
        }
        /// <summary>
        /// Vyrátava priemer z uložených meraní
        /// </summary>
        public double Framerate
        {
            get
            {
                // Returns 0 before the first IncreaseFrameCount call.
                if (!stopwatchStarted) return 0;
                double counter = 0;
                foreach (int frameMeasured in framesMeasured)
                {
                    counter += frameMeasured;
                }
                // Average frames per second from millisecond intervals. With 10 slots of 40 ms
                // each, 10 × 1000 / 400 = 25. Slots not yet written still count in the length as
                // zero intervals.
                return framesMeasured.Length * 1000 / counter;
            }
        }
        public double FramerateUEye
        {
            get
            {
                return framerateUEye;
            }
        }
        /// <summary>
        /// navyšovanie pri každom frame o 1
        /// </summary>
        public void IncreaseFrameCount()
        {
            // The counter wraps to 0 on reaching int.MaxValue, so it never overflows.
            if (++framesCount == int.MaxValue)
            {
                framesCount = 0;
            }
            if (stopwatchStarted)
            {
                stopwatch.Stop();
                // Stores the time since the previous frame, truncated to whole milliseconds, in a
                // ring of framesMeasured.Length slots. Once the ring is full, the oldest slot is
                // overwritten.
                framesMeasured[framesIndex++] = (int)stopwatch.ElapsedMilliseconds;
                if (framesIndex >= framesMeasured.Length)
                {
                    framesIndex = 0;
                }
                stopwatch.Reset();
                stopwatch.Start();
            }
            else
            {
                // The first frame only starts timing, and no interval is recorded until the
                // second.
                stopwatch.Start();
                stopwatchStarted = true;
            }
        }
        /// <summary>
        /// inicializácia parametrov a poľa
        /// </summary>
        /// <param name="length">dĺžka(počet riadkov) parametra pre výpočet rýchlosti </param>
        private void initialize(int length)
        {
            stopwatch = new Stopwatch();
            stopwatchStarted = false;
            framesCount = 0;
            framesIndex = 0;
            framesMeasured = new int[length];
            for (int i = 0; i < length; i++)
            {
                framesMeasured[i] = 0;
            }
            framerateUEye = 0;
        }
        
    }
}
