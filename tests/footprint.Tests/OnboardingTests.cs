/*
 * Walks the onboarding sections by swiping left and right, then checks GO removes them and the
 * sign-up page can be reached.
 */
using Xunit;

namespace footprint.Tests
{
    public class OnboardingTests : AppTest
    {
        [Fact]
        public void swipes_move_the_sections_and_go_removes_the_onboarding()
        {
            start();
            seen("SOCIAL MEDIA");
            notSeen("\"GO\" (160");
            phone.Swipe("SOCIAL MEDIA", "left");
            seen("STATISTICS");
            phone.Swipe("STATISTICS", "left");
            seen("INTERACTION");
            phone.Swipe("INTERACTION", "right");
            seen("STATISTICS");
            phone.Swipe("STATISTICS", "left");
            seen("INTERACTION");
            phone.Tap("GO");
            phone.settle();
            // After GO, settling lets the screen update before the last section is checked as
            // gone.
            notSeen("INTERACTION");
            phone.Tap("Sign up");
            seen("SIGN UP");
        }
    }
}
