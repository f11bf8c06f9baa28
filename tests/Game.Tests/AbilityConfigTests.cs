using DALRITRO.AbilitySystem.Configs;
using DALRITRO.Basic.FixNum;
using Xunit;

namespace Game.Tests
{
    // Hero configs give a named value one number per level (grow tables) and copy one value table
    // into another (ability cooldowns from named values); a level past the table keeps the last number.
    public class AbilityConfigTests
    {
        [Fact]
        public void Named_value_is_read_by_level_and_copied_by_value()
        {
            // Set fills levels from 1: level 1 takes the first number, level 2 the second, level 3
            // the third.
            var grow = new NamedValueCfg("hero_hp_grow");
            grow.Content.Set(0f, 10f, 25.5f);
            Assert.Equal(Fix.Zero, grow.Content.GetByLevel(1));
            Assert.Equal((Fix)10, grow.Content.GetByLevel(2));
            // A fractional number is compared as Float2Fix converts it, not as a whole Fix.
            Assert.Equal(FixHelper.Float2Fix(25.5f), grow.Content.GetByLevel(3));
            Assert.Equal(FixHelper.Float2Fix(25.5f), grow.Content.GetByLevel(9));
            // A value that was never set reads zero.
            Assert.Equal(Fix.Zero, new NamedValueCfg("unset").Content.GetByLevel(1));

            var cooldown = new NamedValueCfg("cooldown");
            // Set copies the numbers. Setting grow again afterwards leaves cooldown at 10 for
            // level 2.
            cooldown.Content.Set(grow.Content);
            grow.Content.Set(0.8f);
            Assert.Equal((Fix)10, cooldown.Content.GetByLevel(2));
            Assert.Equal(FixHelper.Float2Fix(0.8f), grow.Content.GetByLevel(2));
        }
    }
}
