/*
 * Selects titles through a Session that loads UserTitleManager. An unlocked title is worn once the
 * server replies. A locked one comes back as an error and leaves the worn title unchanged, and
 * that error text then goes through LocalizeServerError.
 */
using Xunit;

namespace SystemsTests
{
    [Collection("FrameLoop")]
    public class UserTitleTests
    {
        [Fact]
        public void WearsAnUnlockedTitleAndShowsTheServersRefusalOfALockedOne()
        {
            using (new Session(typeof(UserTitleManager)))
            {
                UserTitleManager titles = UserTitleManager.Instance;
                Assert.Null(titles.LocalTitle);
                Assert.False(titles.GetTitle("ID_TITLE_ROOKIE").IsLocked());
                Assert.True(titles.GetTitle("ID_TITLE_LEGEND").IsLocked());

                // Uses a sentinel that differs from null, because a successful reply sets error to
                // null; RunUntil waits for the callback to overwrite it.
                string error = "none yet";
                UserTitle worn = null;
                titles.SetLocalTitle("ID_TITLE_ROOKIE", (err, title) => { error = err; worn = title; });
                Session.RunUntil(() => error != "none yet");
                Assert.Null(error);
                Assert.Same(titles.GetTitle("ID_TITLE_ROOKIE"), worn);
                Assert.Same(worn, titles.LocalTitle);

                error = "none yet";
                titles.SetLocalTitle("ID_TITLE_LEGEND", (err, title) => { error = err; worn = title; });
                Session.RunUntil(() => error != "none yet");
                // The refused request reports no title and keeps the rookie title worn.
                Assert.Null(worn);
                Assert.Equal("ID_TITLE_ROOKIE", titles.LocalTitle.id);
                // A message the string table has no ID_ERROR_ entry for reaches the player as the server sent it.
                Assert.Equal("title locked", FastUtils.LocalizeServerError(error));
                Assert.Equal(EB.Localizer.GetString("ID_UI_ERROR_UNKNOWN"), FastUtils.LocalizeServerError(null));
            }
        }
    }
}
