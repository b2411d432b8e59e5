using System.IO;
using PrinterCalibration;
using Xunit;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// The remote utility's jobs: uploads, the History screen, /M=100 and /XML starts. The files it
    /// delivers (history, correction data) come from RemoteFiles/.
    /// </summary>
    [Collection("Program")]
    public class EZiSTests
    {
        [Fact]
        public void XmlSwitchAloneTakesTheStartOptionsOfItsXml()
        {
            string xml = Path.Combine(ProgramStart.NewFolder(), "a.xml");
            File.WriteAllText(xml, "<ezisupport><remote_calibration><calibration_info command_line=\"/M=10 /SN=AB12345\"/></remote_calibration></ezisupport>");
            ProgramStart.SetCommandLine("/XML=" + xml);
            CStartUpParameter param = new CStartUpParameter();

            Assert.Equal(xml, param[CStartUpParameter.SW.XML_PATH]);
            Assert.Equal("10", param[CStartUpParameter.SW.MODE]);
            Assert.Equal("AB12345", param[CStartUpParameter.SW.SERIALNO]);
        }
    }
}
