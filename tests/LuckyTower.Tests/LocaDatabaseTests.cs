using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Locale = LuckyTower.LocaDatabase.Locale;
using TextElement = LuckyTower.LocaDatabase.TextElement;

namespace LuckyTower.Tests
{
    public class LocaDatabaseTests : GameTest
    {
        public override void Dispose()
        {
            base.Dispose();
            LuckyTower.Play.ShippedData.Seed();   // the shipped LocaDatabase again
        }

        [Fact]
        public void ALineIsAnsweredInTheTextLanguageThatIsSet()
        {
            var dictionaries = new LocaDictionaries
            {
                EnValuePairs = new Dictionary<string, TextElement> { ["wanst_hello_1_1"] = new TextElement("wanst_hello_1_1", "Hello", true, false) },
                DeValuePairs = new Dictionary<string, TextElement> { ["wanst_hello_1_1"] = new TextElement("wanst_hello_1_1", "Hallo", true, false) },
                RedirectPairs = new Dictionary<string, string>(),
            };
            FileReadWrite.WriteBinaryFile(dictionaries, FilePaths.LocaDatabaseBuild);
            LocaDatabase loca = ScriptableObject.CreateInstance<LocaDatabase>();

            loca.SetLanguage(Locale.EN, Locale.DE);
            Assert.Equal("Hallo", loca.GetTextElement("Wanst_Hello_1_1").Text);
            Assert.Null(loca.GetTextElement("wanst_missing_1_1").Key);

            loca.SetTextLanguage(Locale.EN);
            Assert.Equal("Hello", loca.GetTextElement("wanst_hello_1_1").Text);
        }
    }
}
