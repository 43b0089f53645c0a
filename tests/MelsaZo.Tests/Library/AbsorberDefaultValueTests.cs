/*
 * Checks the absorber defaults and ranges that two classes give: AbsorberDefaultValue itself and
 * NewAbsorberDefaultValue. Both are read through the same base-typed member names, and the asserts
 * expect different numbers from each.
 */
using CommonLib.CaldaRel.Melsazo;
using Mono_ios_Melsazo.SRC.Models;
using Xunit;

namespace MelsaZo.Tests.Library
{
    /// <summary>
    /// L4: the defaults and ranges the absorber setting screens read.
    /// </summary>
    public class AbsorberDefaultValueTests
    {
        [Fact]
        public void GivesTheDefaultsAndRanges()
        {
            // The base class gives comfortable front extend 50, normal rear compress 40, sport
            // rear compress 80 and a normal front extend range of 20 to 80.
            AbsorberDefaultValue values = new AbsorberDefaultValue();
            Assert.Equal(50, values.ComfortableFrontExtendDefaultValue);
            Assert.Equal(40, values.NormalRearCompressDefaultValue);
            Assert.Equal(80, values.SportRearCompressDefaultValue);
            Assert.Equal((20, 80), (values.NormalFrontExtendRangeValue.Min, values.NormalFrontExtendRangeValue.Max));

            // The variable has the base type. These asserts see the new numbers only because the
            // members resolve by the instance, not by the declared type.
            AbsorberDefaultValue newValues = new NewAbsorberDefaultValue();
            Assert.Equal(30, newValues.ComfortableFrontExtendDefaultValue);
            Assert.Equal(55, newValues.NormalRearCompressDefaultValue);
            Assert.Equal(95, newValues.SportRearCompressDefaultValue);
            Assert.Equal((0, 95), (newValues.NormalFrontExtendRangeValue.Min, newValues.NormalFrontExtendRangeValue.Max));
        }
    }
}
