/*
 * Tests two WinForms helpers against real controls: row collections copied to arrays or lists so
 * rows can be removed while the copy is walked, and the error box with its optional log. The error
 * test relies on a Forms timer that ticks inside the modal box's message loop. Each tick records
 * the title of every open form and closes it, which lets the blocking ShowErrorMessage calls
 * return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObviRio.Win.Forms;
using Xunit;

namespace ObviRio.Tests
{
    public class FormsTests
    {
        [Fact]
        public void DataTableHelper_CopiesRowsSoTheGridCanLoseThemWhileTheCopyIsWalked()
        {
            // Without the add-row placeholder, Rows holds only the four names. Full-row selection
            // fills SelectedRows from the rows marked Selected.
            var grid = new DataGridView { AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            grid.Columns.Add("n", "n");
            foreach (string name in new[] { "a", "b", "c", "d" })
                grid.Rows.Add(name);
            grid.Rows[1].Selected = true;
            grid.Rows[2].Selected = true;
            // Removing rows while walking the live SelectedRows would change it underfoot, but the
            // copy stays fixed.
            foreach (DataGridViewRow row in grid.SelectedRows.ToArray())
                grid.Rows.Remove(row);
            Assert.Equal(new[] { "a", "d" }, grid.Rows.ToList().Select(row => row.Cells[0].Value));

            grid.Rows[0].Selected = true;
            foreach (DataGridViewRow row in grid.SelectedRows.ToList())
                grid.Rows.Remove(row);
            Assert.Equal(new[] { "d" }, grid.Rows.ToArray().Select(row => row.Cells[0].Value));
        }

        [Fact]
        public void ShowErrorMessage_ShowsTheBox_AndLogsOnlyWhenTheLogFolderExists()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string log = Path.Combine(dir, "error.log"), unwritable = Path.Combine(dir, "missing", "error.log");
            Directory.CreateDirectory(dir);
            var shown = new List<string>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    shown.Add(box.Text);
                    box.Close();
                }
            };
            timer.Start();
            // Blocks until the timer closes the box.
            ErrorHelper.ShowErrorMessage(new InvalidOperationException("broken"), "First", log);
            // The folder of this path does not exist. The box is still shown, and no folder is
            // created for the log.
            ErrorHelper.ShowErrorMessage(new InvalidOperationException("broken"), "Second", unwritable);
            timer.Stop();

            Assert.Equal(new[] { "First", "Second" }, shown);
            string entry = File.ReadAllText(log);
            // The entry is the time, " ERROR: ", the message and the code the test expects, ending
            // with a newline.
            Assert.Contains(" ERROR: broken 0x80131509" + Environment.NewLine, entry);
            Assert.True(DateTime.Now - DateTime.Parse(entry.Remove(entry.IndexOf(" ERROR:"))) < TimeSpan.FromMinutes(1));
            Assert.False(Directory.Exists(Path.GetDirectoryName(unwritable)));
            Directory.Delete(dir, true);
        }
    }
}
