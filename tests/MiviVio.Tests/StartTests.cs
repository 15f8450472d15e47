using System.Drawing;
using System.Windows.Forms;
using DSkin.Controls;
using Xunit;

namespace MiviVio.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadPutsTheSettingsIntoTheControlsAndCutsTheTabIcons()
        {
            using (var w = new Window(s => { s.DownMax = 5; s.PathChoose = 2; s.NameType = "%NAME%"; s.LastVolume = 40; s.ListenQuality = 0; }))
            {
                Assert.Equal(5m, w.Get<DSkinNumericUpDown>("txtDownMax").Value);
                Assert.True(w.Get<DSkinRadioButton>("rdbDownUser").Checked);
                Assert.Equal("%NAME%", w.Get<DSkinTextBox>("txtNameType").Text);
                Assert.Equal(40, w.Get<DSkinTrackBar>("trackVolume").Value);
                Assert.True(w.Get<DSkinRadioButton>("rdbListen128").Checked);
                Assert.Equal("Music", w.Get<DSkinTextBox>("txtDownBase").Text);
                Assert.Equal(new Size(16, 14), w.Ui(() => w.Get<DSkinTabItem>("tabSearch").Image.Size));
                Assert.Equal(new Size(18, 18), w.Ui(() => w.Get<DSkinTabItem>("tabSetting").Image.Size));
                Assert.Empty(Window.MessagesSeen);
            }
        }

        [Fact]
        public void FirstRunShowsTheNoteAndTheProgramFolder()
        {
            using (var w = new Window(s => s.DownBase = "NorsaZo"))
            {
                Assert.Contains(Window.MessagesSeen, m => m.Contains("By"));
                Assert.Equal("程序根目录\\Music", w.Get<DSkinTextBox>("txtDownBase").Text);
            }
        }

        [Fact]
        public void EachTabItemSelectsItsPage()
        {
            using (var w = new Window())
            {
                var tabs = w.Get<DSkinTabControl>("myMainTab");
                foreach (var name in new[] { "tabSearch", "tabFm", "tabSuggest", "tabPlay", "tabDown", "tabDownSetting", "tabSkinSetting", "tabSetting" })
                {
                    var item = w.Get<DSkinTabItem>(name);
                    w.Ui(() => item.PerformClick());
                    Assert.Same(item.TabPage, w.Ui(() => tabs.SelectedTab));
                }
            }
        }
    }
}
