using System.Collections.Generic;
using AlbeLix.Collections;
using Xunit;

namespace Security.Tests.AlbeLix
{
    public class DictionaryHelperTests
    {
        [Fact]
        public void UninstallSwitchNeedsNoValue()
        {
            var result = DictionaryHelper.CommandLineArgsToDictionary(new[] { "-uninstall", "-lang", "de" }, new List<string> { "-uninstall" });
            Assert.Equal("", result["-uninstall"]);
            Assert.Equal("de", result["-lang"]);
        }
    }
}
