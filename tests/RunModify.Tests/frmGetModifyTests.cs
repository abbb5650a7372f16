using System.Windows.Forms;
using Xunit;

namespace RunModify.Tests
{
    public class frmGetModifyTests
    {
        [Fact]
        public void FormShowsWaitLabelWithItsImage()
        {
            using (var form = new frmGetModify())
            {
                Assert.Equal("Download Modify And Running", form.Text);
                // The label is looked up by control name, so renaming lblGif breaks this test.
                var label = (Label)form.Controls["lblGif"];
                Assert.Equal("انتظر قليلا .........", label.Text);
                Assert.Equal(1, label.Image.Width);
            }
        }
    }
}
