/*
 * These tests drive Form1 directly. Each one shows the form, builds a ParsedPost and awaits
 * PostOneAndLogAsync, then checks the private txtLog box (read through Field), the stub's Records
 * and the post's PostedToBluesky flag. A dry run writes the engine's lines to the log and sends
 * nothing. A live post without an approved licence throws and also sends nothing.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using FbZipToBluesky.Models;
using FbZipToBluesky.Services;
using Xunit;

namespace FbZipToBluesky.Tests
{
    /// <summary>Form1 as Program.Main starts it, posting through PostOneAndLogAsync.</summary>
    public class MainWindowTests : TestBase
    {
        [Fact]
        public async Task DryRun_LogsTheEnginesLines_AndSendsNothing()
        {
            var stub = StartStub();
            using var main = new Form1();
            // Show raises the form's Load event, so the form is fully set up before any posting
            // call.
            main.Show();
            // The form starts in dry-run mode, and the test passes that same flag on rather than a
            // literal.
            Assert.True(main.IsDryRun);
            var post = new ParsedPost { OriginalText = "Beach day", ImagePaths = { Png("a.png", Color.Red) } };

            await main.PostOneAndLogAsync(post, main.IsDryRun);

            string log = Field<TextBox>(main, "txtLog").Text;
            Assert.Contains("[INFO] --- Post attempt (DRY RUN: no post will be sent to Bluesky) ---", log);
            Assert.Contains("[DRY-RUN] Skipping media upload.", log);
            Assert.Empty(stub.Records);
            Assert.False(post.PostedToBluesky);
        }

        [Fact]
        public async Task LivePost_WithoutAnApprovedLicense_Throws_AndSendsNothing()
        {
            var stub = StartStub();
            using var main = new Form1();
            main.Show();
            var post = new ParsedPost { OriginalText = "Beach day" };

            // dryRun: false asks for a live post. The licence gate throws before anything reaches
            // the stub, which is why Records stays empty below.
            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => main.PostOneAndLogAsync(post, dryRun: false));

            Assert.Equal("Posting to Bluesky requires an approved license.", ex.Message);
            Assert.Empty(stub.Records);
            Assert.False(post.PostedToBluesky);
        }
    }
}
