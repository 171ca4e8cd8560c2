// Stand-in for Xamarin.Essentials' accelerometer, a device this machine does not have: readings
// come from the device program (its accel command) and reach the handlers only while monitoring.
using System;

namespace Xamarin.Essentials
{
    public enum SensorSpeed
    {
        Default,
        UI,
        Game,
        Fastest
    }

    public struct Vector3
    {
        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X;
        public float Y;
        public float Z;
    }

    public readonly struct AccelerometerData
    {
        public AccelerometerData(double x, double y, double z)
        {
            Acceleration = new Vector3((float)x, (float)y, (float)z);
        }

        public Vector3 Acceleration { get; }
    }

    public class AccelerometerChangedEventArgs : EventArgs
    {
        public AccelerometerChangedEventArgs(AccelerometerData reading)
        {
            Reading = reading;
        }

        public AccelerometerData Reading { get; }
    }

    public static class Accelerometer
    {
        public static event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;

        public static bool IsMonitoring { get; private set; }

        public static void Start(SensorSpeed sensorSpeed)
        {
            if (IsMonitoring)
            {
                throw new InvalidOperationException("Accelerometer has already been started.");
            }

            IsMonitoring = true;
        }

        public static void Stop()
        {
            IsMonitoring = false;
        }

        /// <summary>A reading from the sensor; dropped while not monitoring.</summary>
        public static void OnChanged(AccelerometerData reading)
        {
            if (IsMonitoring)
            {
                ReadingChanged?.Invoke(null, new AccelerometerChangedEventArgs(reading));
            }
        }
    }
}
