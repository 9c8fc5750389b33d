/*
 * Drives the info page of a booted app: OpenInfo taps InfoButton, waits until the info page is on
 * top of the navigation stack and picks the page's one editor, entry and button out of its
 * descendants. The tests check the page's texts, that a sent note reaches the test server and
 * resets the form, when Send is enabled, and that a send failing on a stopped server leaves the
 * user's input in place.
 */
using System.Linq;
using System.Threading.Tasks;
using CarRadar.Controls;
using CarRadar.ViewModels;
using CarRadar.Views;
using Xamarin.Forms;
using Xunit;

namespace CarRadar.Tests
{
    [Collection("App")]
    public class InfoPageTests
    {
        /// <summary>
        /// Text the editor shows while it holds no note of the user's own; the asserts compare Text
        /// with it, so it must match the app's string exactly.
        /// </summary>
        private const string Placeholder = "Sugest your opinion here...";
        private readonly Backend _backend;

        public InfoPageTests(Backend backend) => _backend = backend;

        private static async Task<(Booted, InfoPage, CustomEditor, Entry, Button)> OpenInfo()
        {
            var booted = await Booted.Start();
            booted.Tap(booted.Find<Button>("InfoButton"));
            await booted.Until(() => booted.Navigation.CurrentPage is InfoPage);
            return booted.Phone.Run(() =>
            {
                var page = (InfoPage)booted.Navigation.CurrentPage;
                var all = ((IElementController)page).Descendants().ToList();
                // Single() fails the test if the page ever gets a second editor, entry or button,
                // so the tuple cannot hold the wrong control.
                return (booted, page, all.OfType<CustomEditor>().Single(), all.OfType<Entry>().Single(), all.OfType<Button>().Single());
            });
        }

        /// <summary>
        /// Imitates a user edit: focus on, text set, focus off, each through the renderer path. The
        /// focus steps matter, since the editor clears the placeholder on focus and puts it back
        /// when left empty, as the second test checks.
        /// </summary>
        private static void Type(Booted booted, CustomEditor editor, string text) => booted.Phone.Run(() =>
        {
            ((IElementController)editor).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            editor.Text = text;
            ((IElementController)editor).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            return 0;
        });

        [Fact]
        public async Task InfoPageShowsItsTextsAndSendsFeedback()
        {
            var (booted, page, editor, email, send) = await OpenInfo();
            using (booted)
            {
                Assert.Equal("Info", booted.Phone.Run(() => page.Title));
                var labels = booted.Phone.Run(() => ((IElementController)page).Descendants().OfType<Label>().Select(l => l.Text).ToList());
                Assert.Equal(5, labels.Count);
                Assert.All(labels, Assert.NotEmpty);
                Assert.Equal("Send", booted.Phone.Run(() => send.Text));
                Assert.Equal(Placeholder, booted.Phone.Run(() => editor.Text));

                Type(booted, editor, "Great app");
                booted.Phone.Run(() => email.Text = "me@example.com");
                // Taken before the tap, so Printed(mark) holds only console lines written after
                // it, such as the server's "Feedback from ..." line.
                var mark = Backend.Mark();
                booted.Tap(send);

                await booted.Until(() => Backend.Printed(mark).Contains("Feedback from me@example.com: Great app"));
                // A successful send resets the form: the placeholder returns, the email empties
                // and Send is disabled, as the placeholder is no note.
                await booted.Until(() => editor.Text == Placeholder && email.Text == "");
                Assert.False(booted.Phone.Run(() => send.IsEnabled));
            }
        }

        [Fact]
        public async Task SendIsEnabledFromTwoCharactersOfOwnNote()
        {
            var (booted, _, editor, _, send) = await OpenInfo();
            using (booted)
            {
                Assert.False(booted.Phone.Run(() => send.IsEnabled));
                // A view model built with null arguments also refuses, so the disabled start comes
                // from the command itself.
                Assert.False(booted.Phone.Run(() => new InfoPageViewModel(null, null).SendFeedbackCommand.CanExecute(null)));

                booted.Phone.Run(() => { ((IElementController)editor).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true); return 0; });
                Assert.Equal("", booted.Phone.Run(() => editor.Text));
                Assert.False(booted.Phone.Run(() => send.IsEnabled));
                // One character keeps Send disabled; two enable it.
                booted.Phone.Run(() => editor.Text = "a");
                Assert.False(booted.Phone.Run(() => send.IsEnabled));
                booted.Phone.Run(() => editor.Text = "ok");
                Assert.True(booted.Phone.Run(() => send.IsEnabled));

                Type(booted, editor, "");
                Assert.Equal(Placeholder, booted.Phone.Run(() => editor.Text));
                Assert.False(booted.Phone.Run(() => send.IsEnabled));
            }
        }

        [Fact]
        public async Task FailedSendKeepsTheUsersText()
        {
            var (booted, _, editor, email, send) = await OpenInfo();
            using (booted)
            {
                Type(booted, editor, "Keep me");
                booted.Phone.Run(() => email.Text = "me@example.com");
                // Stops the server the whole collection shares; the finally restarts it so later
                // tests find one. The half-second wait lets the failing send run its course before
                // the texts are checked.
                await _backend.StopServer();
                try
                {
                    booted.Tap(send);
                    await Task.Delay(500);
                }
                finally
                {
                    await _backend.StartServer();
                }
                Assert.Equal("Keep me", booted.Phone.Run(() => editor.Text));
                Assert.Equal("me@example.com", booted.Phone.Run(() => email.Text));
            }
        }
    }
}
