using System.Windows.Forms;
using Xunit;

namespace FormEditor.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void MainWindowOpens()
        {
            using (MainForm form = new MainForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.True(form.Visible);
            }
        }
    }
}
