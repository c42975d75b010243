/*
 * For 8-bit data MaxVal is the largest distance of any sample from 128, and all-silent data gives
 * 1 instead of 0.
 */
using Braveren.AppFramework.WPF;
using Xunit;

namespace AfWPFTools.Tests
{
    public class WaveDataTests
    {
        [Fact]
        public void EightBitWaveScalesToTheDistanceFromTheCentre128()
        {
            WaveFormat format = new WaveFormat(1, 8000, 8);

            Assert.Equal(1, new WaveData(format, new byte[] { 128, 128, 128 }).MaxVal);
            // |100−128| = 28 and |150−128| = 22, so MaxVal is 28.
            Assert.Equal(28, new WaveData(format, new byte[] { 128, 100, 150 }).MaxVal);
        }
    }
}
