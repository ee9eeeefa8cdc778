using Xunit;
namespace Tests
{
    [Collection("ZendaTia")]
    public class StartTests
    {
        [Fact]
        public void MainWindowShowsWithProgramNameAndEmptyGrid()
        {
            Assert.Equal("IxmetorView", App.Ui(() => App.Form.Text));
            Assert.Equal(0, App.Ui(() => App.Hub.ProductDirList.Count));
        }
    }
}
