/*
 * Checks how startup reads command-line switches, what module settings default to when the ini
 * file is missing, and how ListView rows are compared when sorting. Several tests set the
 * process-wide command line through ProgramStart.SetCommandLine before building a
 * CStartUpParameter, so they depend on shared state.
 */
using System.Windows.Forms;
using PrinterCalibration;
using Xunit;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel, so the command line one test
    /// sets cannot change while another test is running.
    /// </summary>
    [Collection("Program")]
    public class StartUpTests
    {
        [Fact]
        public void SwitchesTakeTheFirstMatchAndShortNameFallsBackToPrinter()
        {
            // LEVEL appears twice and the first value, 2, is expected. A bare "/XML" switch with
            // no value is expected to read as an empty string.
            ProgramStart.SetCommandLine("/M=0", "/LV=2", "/PR=PRN1", "/SN=AB12345", "/LV=7", "/XML");
            CStartUpParameter param = new CStartUpParameter();

            Assert.Equal("2", param[CStartUpParameter.SW.LEVEL]);
            Assert.Equal("PRN1", param[CStartUpParameter.SW.PRINTER_SHORT]);
            Assert.Equal(string.Empty, param[CStartUpParameter.SW.XML_PATH]);

            // When "/PRS" is given, its value P1 is expected in place of the "/PR" value.
            ProgramStart.SetCommandLine("/M=0", "/PR=PRN1", "/PRS=P1");
            Assert.Equal("P1", new CStartUpParameter()[CStartUpParameter.SW.PRINTER_SHORT]);
        }

        [Fact]
        public void LoneArgumentIsReadAsXmlPath()
        {
            ProgramStart.SetCommandLine("missing.xml");
            Assert.Equal("missing.xml", new CStartUpParameter()[CStartUpParameter.SW.XML_PATH]);
        }

        [Fact]
        public void ModuleSettingDefaultsGiveTwoColorimetersAndNoOptions()
        {
            CModuleSettingInfo info = new CModuleSettingInfo();
            // The test expects default settings after reading this ini file.
            info.ReadModuleSettingInfo(System.IO.Path.Combine(ProgramStart.NewFolder(), "none.ini"));

            Assert.Equal(new[] { 0, 1 }, info.GetColorimeterIDList());
            Assert.Equal((int)CMsgIniDef.MsgID.ID_41603_EYEONE, info.Colorimeter[1].MsgID);
            Assert.Equal("EyeOne", info.Colorimeter[1].Name);
            Assert.False(info.IsAutoReflectEnabled);
            Assert.False(info.IsFunctionBtnEnabled);
        }

        [Fact]
        public void ListViewRowsSortByNumberAndDateInEitherOrder()
        {
            ListViewItem a = new ListViewItem(new[] { "10", "2024/01/02 10:00" });
            ListViewItem b = new ListViewItem(new[] { "9", "2023/12/31 23:59" });

            // As numbers, 10 is greater than 9. As strings, "10" sorts before "9" because '1'
            // comes before '9'.
            Assert.True(new ListViewItemComparer(0, SortOrder.Ascending, ListViewItemComparer.Type.Number, null).Compare(a, b) > 0);
            Assert.True(new ListViewItemComparer(0, SortOrder.Ascending, ListViewItemComparer.Type.String, null).Compare(a, b) < 0);
            // Row a's date is later, so a descending sort places it first.
            Assert.True(new ListViewItemComparer(1, SortOrder.Descending, ListViewItemComparer.Type.DateTime, "yyyy/MM/dd HH:mm").Compare(a, b) < 0);
            // SortOrder.None treats every pair as equal.
            Assert.Equal(0, new ListViewItemComparer(0, SortOrder.None, ListViewItemComparer.Type.Number, null).Compare(a, b));
        }
    }
}
