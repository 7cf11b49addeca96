using Sdmt.Model;
using Xunit;

namespace Sdmt.Tests
{
    public class InclinationTests
    {
        [Fact]
        public void CalcolaAngoli_GivesTheTiltFromTheZeroReading()
        {
            var reading = new Inclinazione { IX = 100, IY = 100, IZ = 1000, ZeroIX = 0, ZeroIY = 0, ZeroIZ = 1000 };

            reading.CalcolaAngoli();

            Assert.Equal(5.68, reading.Angle1, 2);
            Assert.Equal(5.68, reading.Angle2, 2);
            Assert.Equal(8.01, reading.Angle, 2);
        }

        [Fact]
        public void CalcolaAngoli_WithoutAZeroReading_GivesNoTilt()
        {
            var reading = new Inclinazione { IX = 100, IY = 100, IZ = 1000 };

            reading.CalcolaAngoli();

            Assert.Equal(0, reading.Angle);
        }
    }
}
