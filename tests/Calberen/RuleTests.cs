using System;
using System.Windows.Forms;
using ActionHandlers;
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Security.Tests.Calberen
{
    /// <summary>Rules of the program's own classes that need no screen.</summary>
    [Collection("Calberen session")]
    public class RuleTests
    {
        [Fact]
        public void AProtectionLevelParsesItsNameInAnyCase()
        {
            Program.LoadStrings();
            Assert.Same(ProtectionLevel.DenyAll(), ProtectionLevel.Parse("denyall"));
            Assert.Same(ProtectionLevel.Custom(), ProtectionLevel.Parse("CUSTOM"));
            Assert.Equal("Deny all", ProtectionLevel.DenyAll().ToString());
            Assert.Throws<SettingParseException>(delegate { ProtectionLevel.Parse("Medium"); });
        }

        [Fact]
        public void TheScreenIdsFollowTheirLettersWithTheHomeScreenFirst()
        {
            Assert.Equal(0, (int)ProtectionFeature.Home);
            Assert.Equal(ProtectionFeature.A, ProtectionFeature.Overview);
            Assert.Equal(7, (int)ProtectionFeature.Scan);
            Assert.Equal(15, (int)ProtectionFeature.AntiTheftSettings);
            Assert.Equal(27, (int)ProtectionFeature.n);
            Assert.Equal(28, new System.Collections.Generic.HashSet<ProtectionFeature>((ProtectionFeature[])Enum.GetValues(typeof(ProtectionFeature))).Count);
        }

        /// <summary>The main program and Common read the same engine store: the same letter is the same key.</summary>
        [Fact]
        public void TheSettingKeysAreCommonsKeys()
        {
            int same = 0;
            foreach (string name in Enum.GetNames(typeof(StatusCode)))
            {
                if (Enum.IsDefined(typeof(Common.KeyCode), name) && name.Length == 2 && char.IsDigit(name[1]))
                {
                    Assert.Equal((uint)Enum.Parse(typeof(Common.KeyCode), name), (uint)Enum.Parse(typeof(StatusCode), name));
                    same++;
                }
            }
            Assert.True(same > 30);
        }
    }
}
