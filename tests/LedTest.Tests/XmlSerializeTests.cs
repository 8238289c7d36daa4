/*
 * Round-trips a LedClass with ten properties set through an XML string and through a file. Each
 * copy must give every value back.
 */
using System;
using Common;
using LedManager;
using Xunit;

namespace LedTest.Tests
{
    public class XmlSerializeTests
    {
        [Fact]
        public void LedClassGoesToXmlTextAndFileAndBack()
        {
            LedClass led = new LedClass { LedName = "一号屏", LedColor = 2, LedIp = "127.0.0.1", LedXpoint = 3, LedYpoint = 4, LedWidth = 128, LedHeight = 32, VoiceInterface = 1, CommunicationType = 1, LedCode = "A01" };

            LedClass fromText = XmlSerialize.DeXMLSerialize<LedClass>(XmlSerialize.XMLSerialize(led));
            XmlSerialize.ObjctToXmlFile(led, "led-test.xml");
            // The file is read back from the application base directory, so the test passes only
            // if ObjctToXmlFile writes the relative name there.
            LedClass fromFile = XmlSerialize.XmlFileToObjct<LedClass>(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "led-test.xml");

            foreach (LedClass back in new[] { fromText, fromFile })
            {
                Assert.Equal(new object[] { "一号屏", 2, "127.0.0.1", 3, 4, 128, 32, 1, 1, "A01" },
                    new object[] { back.LedName, back.LedColor, back.LedIp, back.LedXpoint, back.LedYpoint, back.LedWidth, back.LedHeight, back.VoiceInterface, back.CommunicationType, back.LedCode });
            }
        }
    }
}
