/*
 * Shows a full-screen congratulation overlay for reaching a level from 1 to 5, with a gradient
 * background, a medal image and the level name. animIn checks the level, fills the views, hides
 * the menu, fades in and plays particles. The dismiss button fades the overlay out, restores the
 * menu, stops the particles and clears activeOverlay when the parent is a ChartView. isShown keeps
 * a second show or dismiss from running while one is already in effect. The overlay stays input
 * transparent while hidden, so it does not take touches meant for views beneath it.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace footprint.Pages {
	public class LevelChangeView : RelativeLayout {
        RBoxView bg;
        Label title, text1, levelString;
        Image image;
        FootprintButton dismiss;
        ImageSource[] source;
        /// <summary>
        /// Paired with bgEndColors by index: entry i holds the gradient start color for level i+1.
        /// Both arrays need five entries to fill the colors table.
        /// </summary>
        string[] bgStartColors = new string[]{
			"#FBC02D","#C9D1D0","#FFFF00","#CFD8DC","#B2EBF2"
		};
        string[] bgEndColors = new string[]{
			"#F57F17","#6B6C67","#FFD600","#607D8B","#80DEEA"
		};
        /// <summary>
        /// Holds [level - 1, 0] for the gradient start and [level - 1, 1] for the gradient end.
        /// </summary>
        Color[,] colors;
        string[] levelText;
        bool isShown = false;

        SKParticles particles;

        public LevelChangeView() {
            this.Opacity = 0;
            this.InputTransparent = true;
			createViews();
			addViews();
			addListeners();
		}

		private void createViews() {
            colors = new Color[5,2];
            for (int i = 0; i < colors.GetLength(0); i++) {
                for (int j = 0; j < colors.GetLength(1); j++) {
                    colors[i,j] = j == 0 ? Color.FromHex(bgStartColors[i]) : Color.FromHex(bgEndColors[i]);
                }
            }
            bg = new RBoxView()
            {
                BackgroundColor = Color.White
            };
            // Loads image files "medal_1" to "medal_5", so the medal for level n is at index n -
            // 1.
            source = new ImageSource[5];
            for (int i = 0; i < source.Length; i++){
                source[i] = new FileImageSource()
                {
                    File = "medal_"+(i+1),
                };
            }
			title = new Label{
                Text = "Congratulations",
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(24),
                VerticalTextAlignment = TextAlignment.Center
            };
			image = new Image();
            text1 = new Label{ Text = "You have gone to the next level!",FontSize = LayoutTools._h(12) };
            levelString = new Label{ FontSize = LayoutTools._h(50),FontFamily = gb.mediumFont };
            // Indexed by level - 1, e.g. level 3 shows "GOLD".
            levelText = new string[] { "BRONZE", "SILVER", "GOLD", "PLATINUM", "DIAMOND" };
            Image acceptIcon = new Image()
            {
				Aspect = Aspect.AspectFit,
                Source = "accept",
            };
			dismiss = new FootprintButton(acceptIcon, 25, 0, null);

            particles = new SKParticles(){InputTransparent = true};
		}

        private void addViews()
        {
            LayoutTools.addChildFitParent(this, bg, 0, 0, 1, 1);
            LayoutTools.addChild(this,title,LayoutTools._w(0),LayoutTools._h(27),LayoutTools._w(LayoutTools.widthRef),LayoutTools._h(45));
            LayoutTools.addChild(this, image, LayoutTools._w(87), LayoutTools._h(150), LayoutTools._w(201), LayoutTools._h(252));
            LayoutTools.addChild(this, text1, LayoutTools._w(47), LayoutTools._h(432), LayoutTools._w(283), LayoutTools._h(25));
            LayoutTools.addChild(this, levelString, LayoutTools._w(47), LayoutTools._h(465), LayoutTools._w(283), LayoutTools._h(45));
            LayoutTools.addChild(this, dismiss, LayoutTools._w(159), LayoutTools._h(580), LayoutTools._w(56), LayoutTools._w(56));
            // The particle layer is added last and covers the whole screen, so it draws above the
            // other children; being input transparent, it still lets taps reach the medal and the
            // dismiss button.
            LayoutTools.addChild(this, particles, 0, LayoutTools._h(0), gb.screenWidth, gb.screenHeight);
		}

        private void addListeners()
        {
            dismiss.tap.Tapped += dismissAction;
            //medal image tap-on effect
            Core.addClick(image, () => { particles.animIn(); });
        }
        public async Task animIn(int level) {
            // Any level outside 1 to 5 is ignored, because setLevel would index past the
            // five-entry tables.
            if(level > 5 | level <= 0){
                return;
            }
            if(isShown) {
                return;
            }
            // Set before any await, so a second call made during the fade returns without
            // restarting it.
            isShown = true;
            setLevel(level);
            this.InputTransparent = false;
            this.IsVisible = true;
            await Core.hideMenu(true);
            await this.FadeTo(1, Animations.duration);
            await particles.animIn();
        }

        /// <summary>
        /// Does nothing unless the overlay is shown. It then fades out fully before restoring the
        /// menu, stopping the particles and hiding the view.
        /// </summary>
        private async void dismissAction(object sender, System.EventArgs e)
        {
            if(!isShown) {
                return;
            }
            isShown = false;
            await this.FadeTo(0, Animations.duration);
            await Core.hideMenu(false);
            particles.animOut();
            this.IsVisible = false;
            if(Parent is ChartView) {
                ((ChartView)Parent).activeOverlay = false;
            }
            this.InputTransparent = true;
        }

        /// <summary>
        /// Example: level 2 takes colors[1,0] and colors[1,1], source[1] ("medal_2") and "SILVER".
        /// </summary>
        private void setLevel(int level)
        {
            bg.StartColor = colors[level-1,0];
            bg.EndColor = colors[level-1,1];
            image.Source = source[level-1];
            levelString.Text = levelText[level-1];
        }
    }
}
