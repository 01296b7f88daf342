/*
 * Lays out a horizontal row of views that share one scroll position, moving them all by setting
 * each TranslationX to minus ScrollX instead of using a scroll container. A pan gesture drags that
 * position live. On release, moveScrollX picks the target index using quarter-step thresholds and
 * animates a snap to index times contentWidth. ScrollToAsync either jumps there or runs one named
 * animation, cancelling any earlier one, and finishedScrollTask re-enables taps after an
 * undisturbed snap. Callers gate taps through allowTap, which waits for the scroll to settle, and
 * then call tapFinished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace footprint.Pages {
	public class CarouselView: RelativeLayout {

		/// <summary>
		/// Base position a drag is measured from; it is committed when a pan ends and updated on
		/// every animation frame.
		/// </summary>
		double _xOffset;
		double _yOffset;
		/// <summary>
		/// Current scroll position in pixels; every element's TranslationX is its negation.
		/// </summary>
		double ScrollX;
		private double xMove = 0;
		private double initialScroll;
		private uint time = 250;

		public double elementWidth = gb.screenWidth;
		public double elemetHeight = gb.screenHeight;

		/// <summary>
		/// Task of the running snap animation: completed with false when a newer scroll aborts it,
		/// or with true when the animation finishes.
		/// </summary>
		TaskCompletionSource<bool> scrollAnimTask;

		public int _indexElement = 0;
		private bool tappedElementInProgress;

		double contentWidth = 0;
		double spacing = 0;
		double horizontalPadding = 0;
		double topPadding = 0;
		double botPadding = 0;

		public List<View> elementsList = new List<View>();
		double totalX = 0;
		public int panCounter = 0;

		public double indicatorW = 45;
		public double indicatorBallSize = 12;
		public RBoxView indicator1;
		public RBoxView indicator2;
		public RBoxView indicator3;

		PanGestureRecognizer gesture;
		public TapGestureRecognizer tapGesture;

		List<Task> animationScroll = new List<Task>();
		private bool tapInProgress = false; 

		public Func<Task<List<View>>> createElementsFunc;
		public Action<string> finishedScrollAction;
		public Action endAction;

		Animation scrollAnim;
		private string AnimationName = "scrollAsyncAnimation";
		private View page1;
		private View page2;
		private View page3;
		/// <summary>
		/// False from the first pan update until a snap ends undisturbed or the pan was tap-sized;
		/// allowTap refuses taps while it is false.
		/// </summary>
		private bool AfterScroll = true;

		public CarouselView(double elementW = -1, double elementH = -1, double spacing = 0, double width = 0, Action endAction = null, View swipeArea = null) {
			if (elementW > 0) {
				elementWidth = elementW;
			}
			if (elementH > 0) {
				elemetHeight = elementH;
			}


			this.spacing = spacing;
			createElementsFunc = null;

			this.endAction = endAction;
			animationScroll = new List<Task>();

			// One carousel step, so element n is centred when ScrollX equals n * contentWidth.
			contentWidth = elementWidth + spacing;
			scrollAnim = new Animation(animScroll);
			IsClippedToBounds = true;
			BackgroundColor = Color.Transparent;
			gesture = new PanGestureRecognizer();
			gesture.PanUpdated += PanUpdated;
			if (swipeArea != null) {
				swipeArea.GestureRecognizers.Add(gesture);
			} else {
				GestureRecognizers.Add(gesture);
			}

			// Centres an element in the given width, e.g. a width of 400 and an element of 300
			// leave 50 on each side.
			horizontalPadding = (width - elementWidth) / 2;
			topPadding = 0;
			botPadding = 0;

			tapGesture = new TapGestureRecognizer();
			

			elementsList = new List<View>();
		}

		public void PanUpdated(object sender, PanUpdatedEventArgs e) {
			try {
				panCounter++;

				// Smooths the drag by moving totalX 55% toward TotalX on each update, e.g. from 0
				// toward a TotalX of 100 it gives 55, then 79.75.
				totalX = totalX * 0.45 + e.TotalX * 0.55;

				AfterScroll = false;

				if(tappedElementInProgress) {
					return;
				}

				if(elementsList.Count <= 0)
					return;

				switch (e.StatusType) {
					case GestureStatus.Running:
					// Dragging right (positive totalX) lowers the scroll, applied without
					// animation from the base fixed at the last commit.
					ScrollToAsync(_xOffset - totalX, 0, false);
						break;
					case GestureStatus.Started:
						break;

					case GestureStatus.Canceled:
					case GestureStatus.Completed:
						// A cancelled pan snaps as a completed one does.
						// Commits the drag position as the new base; the next pan measures from
						// here, so totalX must restart at 0.
						_xOffset = ScrollX;
						totalX = 0;
						// Fewer than 10 updates and under 4 pixels of movement on each axis count
						// as a tap, so taps are allowed again straight away.
						if(panCounter < 10 & Math.Abs(e.TotalX) < 4 & Math.Abs(e.TotalY) <4) {
							AfterScroll = true;
						}
						panCounter = 0;
						moveScrollX();
						break;
				}
			} catch(Exception) {

			}
		}

		public void moveScrollX() {
			// Whole steps scrolled; comparing this with _indexElement tells whether the drag went
			// back or forward.
			int integerSection = (int)(ScrollX / contentWidth);
			int i = (int)((ScrollX - contentWidth * _indexElement) / contentWidth);
			double remainingX = ScrollX % contentWidth + i * contentWidth;
			// With contentWidth 100 and index 2: ScrollX 160 gives integerSection 1 and remainingX
			// 60 (at most 75), so the index drops to 1. ScrollX 180 gives 80, so it stays at 2.
			// ScrollX 260 gives 60 (over 25), so it rises to 3.
			if (integerSection < _indexElement) {
				if (remainingX <= 0){
					if (_indexElement - 1 >= 0)
						_indexElement--;
				} else if (remainingX <= contentWidth * 0.75){
					_indexElement--;
				}
			} else {
				if (remainingX > contentWidth * 0.25) {
					int totalElements = elementsList.Count;
					// Scroll position of the last element; past it, the index rises only while
					// another element exists.
					double maxScrollX = totalElements * (elementWidth + spacing) - contentWidth;
					if (ScrollX > maxScrollX) {
						if (_indexElement + 1 < totalElements) {
							_indexElement++;
						}
					}else{
						_indexElement++;
					}
				}
			
			}
			// Continuation runs on the main thread when the snap animation ends or is cancelled;
			// one that no new drag cut short restores tapping and calls endAction.
			ScrollToAsync(_indexElement * contentWidth, 0).ContinueWith(finishedScrollTask, TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Returns at once if the scroll already sits on the index position, comparing truncated
		/// integers. It animates only when the target is index 0 and the scroll is not, then
		/// commits ScrollX as the drag base.
		/// </summary>
		public async Task finishScroll(){
			if (((int)ScrollX) == (int)(_indexElement * contentWidth))
				return;

			if ((int)(ScrollX) != 0 && (int)(_indexElement * contentWidth) == 0) {
				await ScrollToAsync((int)(_indexElement * contentWidth), 0);
			}

			_xOffset = ScrollX;
		}

		public bool isFinishedScroll() {
			return (int)(ScrollX) == (int)(_indexElement * contentWidth);
		}
		private void finishedScrollTask(Task scrollTask) {
			// A drag begun since the snap started (it cut the snap short) keeps its own base,
			// and taps stay off until it snaps.
			if (panCounter > 0) return;
			_xOffset = ScrollX;
			AfterScroll = true;
			if (endAction != null)
				Device.BeginInvokeOnMainThread(endAction);
		}

		/// <summary>
		/// Once the scroll has settled, the current element's layout x plus its TranslationX equals
		/// horizontalPadding, so this slot does not depend on the index.
		/// </summary>
		public double[] posCurrenItem() {
			double posx = horizontalPadding;
			double posy = topPadding;

			return new double[] { posx, posy };
		}

		/// <summary>
		/// Returns the scroll state and every element to index 0.
		/// </summary>
		private async Task resetScrollX() {
			_xOffset = 0;
			_indexElement = 0;
			ScrollX = 0;
			foreach (View element in elementsList) {
				element.TranslationX = 0;
			}
		}

		public void clearElements() {
			Children.Clear();
			elementsList.Clear();
			resetScrollX();
		}

		
		/// <summary>
		/// A second call while a tap is in progress only nudges the scroll and returns false.
		/// Otherwise it waits, polling every 15 ms, until the scroll settles, then returns true
		/// only for the current element, leaving tapInProgress set until tapFinished is called.
		/// </summary>
		public async Task<bool> allowTap(object sender) {
			if(AfterScroll == false) {
				return false;
			}

			if(tapInProgress == false) {
				tapInProgress = true;
			} else {
				await finishScroll();
				return false;
			}

			await finishScroll();
			while (!isFinishedScroll()) {
				await Task.Delay(15);
			}

			if (elementsList.IndexOf(sender as View) == _indexElement) {
				return true;
			}


			tapInProgress = false;
			return false;

		}

		public void tapFinished() {
			tapInProgress = false;
		}

		public void addElements(List<View> elements) {
			int indexCount = this.elementsList.Count;
			double ScrollXInitial = ScrollX * -1;
			foreach (View element in elements) {
				// Copied to a local so each constraint lambda keeps its own index.
				int divIndex = indexCount++;
				element.InputTransparent = true;
					elementsList.Add(element);

				Children.Add(element, Constraint.RelativeToParent((p) => {
					return horizontalPadding + (elementWidth + spacing) * divIndex;
				}),
					   Constraint.Constant(topPadding),
					   Constraint.Constant(elementWidth),
					   Constraint.Constant(elemetHeight));
				// Shifts the new element by the current scroll so it lines up with the existing
				// ones.
				element.TranslationX = ScrollXInitial;
			}
		}

		#region animation
		async Task ScrollToAsync(double x, double y, bool anim = true) {
			// Stops any running snap and completes its task with false so that its awaiting caller
			// resumes.
			this.AbortAnimation(AnimationName);

			if (scrollAnimTask != null) {
				scrollAnimTask.TrySetResult(false);
			}

			if (!anim) {
				double xD = x - ScrollX;
				ScrollX = ScrollX + xD;

				double scrollIndexTranslationX = ScrollX * -1;

				foreach (View element in elementsList) {
					element.TranslationX = scrollIndexTranslationX;
				}
				return;
			}

			scrollAnimTask = new TaskCompletionSource<bool>();
			xMove = x - ScrollX;
			initialScroll = ScrollX;
			// Runs for 250 ms with SinOut easing; animScroll receives values from 0 to 1.
			this.Animate(AnimationName, scrollAnim, rate: 64, length: time, easing: Easing.SinOut,
			 finished: (val, repeat) => scrollAnimTask.TrySetResult(true));
			await scrollAnimTask.Task;

		}
		private void animScroll(double value) {
			// Interpolates from initialScroll, e.g. from 100 toward 300 at value 0.5 gives 200. It
			// also moves _xOffset so that a new drag starts from the frame shown.
			double xT = xMove * value;
			ScrollX = initialScroll + xT;

			_xOffset = ScrollX;

			foreach (View element in elementsList) {
				element.TranslationX = ScrollX * -1;
			}
		}

		public async Task scrollToElement(int sindex) {
			// Indices at or past the element count are ignored.
			if(sindex >= elementsList.Count) {
				return;
			}

			_indexElement = sindex;

			await ScrollToAsync(_indexElement * contentWidth, 0);
		}

		public View getCurrentElement() {
			// Returns null when no element exists at _indexElement, e.g. after clearElements.
			if(elementsList.Count > _indexElement) {
				return elementsList[_indexElement];
			}

			return null;
		}
		#endregion
	}
}
