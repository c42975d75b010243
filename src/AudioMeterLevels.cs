/*
 * Holds one level per meter channel; assigning a new instance to AudioMeter.Levels triggers an
 * update.
 */
namespace Braveren.AppFramework.WPF
{
    public class AudioMeterLevels
    {
        private double[] _Levels;

        public AudioMeterLevels(double[] arr)
        {
            _Levels = arr;
        }

        public double[] Levels
        {
            get { return _Levels; }
            set { _Levels = value; }
        }
    }
}
