/*
 * A full-screen overlay where the user picks between minCat and maxCat interest categories, shown
 * as removable chips in a two-column grid. show() resets state, places any categories passed in,
 * fetches the full category list from the server and fades the view in. Tapping the search row
 * opens a search layer that filters that list on a background task, leaving out categories already
 * picked. Picking a row adds a chip through AddCategory and updateCategories. Next sends the
 * picked ids and then calls dismiss(), which releases anyone waiting in isReady(). The shared
 * catData list drives the chips, the search exclusion and the submission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using footprint.DataModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace footprint.Pages
{
	public class SocialInterestsView : RelativeLayout
	{
		Label title, infoText, counterLabel, noSelectedCategoriesText, noCatFoundLabel, searchTitle, catCountLabel, selectedCatLabel, submitCategory;
		Image searchIco, closeSearch, suggestButton;
		BoxView line, searchBg, searchArea;
		RBoxView bg, closeSearchArea, sendFeedback;
		/// <summary>
		/// Views of the search layer, faded and shown or hidden together by showSearch, hideSearch
		/// and initState.
		/// </summary>
		View[] searchViews;
		MyEntry searchEntry;
		ListView list;
		FootprintButton nextButton;
		/// <summary>
		/// One pooled chip per slot up to maxCat; updateCategories reuses these views instead of
		/// creating new ones.
		/// </summary>
		RBoxView[] catBg;
		Image[] catClose;
		BoxView[] closeArea;
		Label[] catLabel;
		/// <summary>
		/// Each entry is {name, id}: index 0 is the chip text and index 1 is the id used for
		/// matching, removal and submission.
		/// </summary>
		List<string[]> catData;
		RelativeLayout categoryLayer;

		/// <summary>
		/// catMaxColums sets the chips per row; minCat and maxCat bound how many picks Next accepts
		/// and AddCategory allows.
		/// </summary>
		int maxCat = 5, minCat = 3, indexCat = -1, catMaxColums = 2;
		/// <summary>
		/// Chip grid geometry: the origin is (catXi, catYi), each column steps by catXd and each
		/// row by catYd, and each chip is catW by catH.
		/// </summary>
		double catXi, catYi, catXd, catYd, catW, catH;
		bool searchVisible, enableNext;
		/// <summary>
		/// Completed by dismiss and awaited by isReady; initState replaces it so each showing gets
		/// a fresh one.
		/// </summary>
		TaskCompletionSource<bool> categoriesReady;
		List<CategoryData> AllCategories;
        /// <summary>
        /// Keeps a second chip tap from running removeCategory while one removal is still in
        /// progress.
        /// </summary>
        bool removeInProgress;

		/// <summary>
		/// The order matters: addViews and addListeners need the views from createViews, and
		/// initState needs the chip arrays and catData.
		/// </summary>
		public SocialInterestsView() : base()
		{
			InputTransparent = false;
			createViews();
			addViews();
			addListeners();
			initState();
		}

		void createViews()
		{
			bg = new RBoxView
			{
				StartColor = gb.secondaryColor,
				EndColor = gb.mainColor,
			};

			title = new Label
			{
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(18),
				Text = "SOCIAL INTERESTS",
			};
			infoText = new Label
			{
				FontFamily = gb.mediumFont,
				FontSize = LayoutTools._h(12),
				Opacity = 0.6,
				VerticalTextAlignment = TextAlignment.Start,
				Text = "Select 3 to 5 topics that you typically post about",
			};
			sendFeedback = new RBoxView{
				BackgroundColor = Color.FromHex("#48C6EF"),
				BorderRadius = 5,
                StrokeColor = Color.Transparent,
			};
            searchArea = new BoxView { BackgroundColor = Color.Transparent };
			searchIco = new Image
			{
				Source = ImageSource.FromFile("search"),
			};
            line = new BoxView{ BackgroundColor = Color.White,};

			counterLabel = new Label
			{
				FontFamily = gb.boldFont,
				Opacity = 0.6,
				FontSize = LayoutTools._h(14),
				HorizontalTextAlignment = TextAlignment.Start
			};

			noSelectedCategoriesText = new Label
			{
				FontSize = LayoutTools._h(12),
				InputTransparent = true,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "You have not selected categories"
			};

			noCatFoundLabel = new Label
            {
                FontSize = LayoutTools._h(14),
                InputTransparent = true,
				HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.DarkGray,
                Text = "No results found but submit your suggestion to help us grow our database!"
			};

			submitCategory = new Label
            {
                FontSize = LayoutTools._h(12),
				InputTransparent = true,
                FontFamily = gb.mediumFont,
				HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
				Text = "Submit Category"
			};
            
			searchBg =new BoxView { BackgroundColor = Color.White};
			closeSearch = new Image
			{
				Source = ImageSource.FromFile("btnCloseDark"),
			};
			searchTitle = new Label
			{
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(18),
				TextColor =Color.FromHex("#6F86D6"),
				Text = "SEARCH",
			};

			catCountLabel = new Label
			{
				FontFamily = gb.boldFont,
				FontSize = LayoutTools._h(11),
				TextColor = Color.DarkGray,
				Text = "",
			};
			selectedCatLabel = new Label
			{
				FontFamily = gb.boldFont,
				Opacity = 0.6,
				FontSize = LayoutTools._h(15),
				HorizontalTextAlignment = TextAlignment.Start,
				Text = "",

			};

			// The keyboard's search key runs the same filter as typing.
			searchEntry = new MyEntry
			{
				Placeholder = "Start typing here..",
				PlaceholderColor = Color.FromHex("#1A1918").MultiplyAlpha(0.2),
				TextColor = Color.FromHex("#1A1918").MultiplyAlpha(0.2),
				FontSize = LayoutTools._h(25),
				returnKeyDefault = true,
				ReturnType = ReturnType.Search,
				returnAction = searchCategory
			};
			searchEntry.TextChanged += searchTextChanged;
			list = new ListView();
			list.SeparatorVisibility = SeparatorVisibility.None;
			list.HasUnevenRows = true;
			// Rows are CategoryCell; the items are the {name, id} string pairs built by the
			// filters.
			list.ItemTemplate = new DataTemplate(typeof(CategoryCell));
            list.ItemSelected += categorySelectedHandler;

			// The last three views form the "no results" block, which the filters fade in only
			// when nothing matches.
			searchViews = new View[] {
			searchBg, searchTitle,searchEntry,list,
				catCountLabel, noCatFoundLabel,
				sendFeedback, submitCategory,
			};
			categoryLayer = new RelativeLayout();

			// Chip geometry is scaled to the screen once here and read by updateCategories on
			// every rebuild.
			catXi = LayoutTools._w(47);
			catYi = LayoutTools._h(232);
			catXd = LayoutTools._w(157);
			catYd = LayoutTools._h(60);
			catW = LayoutTools._w(126);
			catH = LayoutTools._h(40);

			// Arrays are sized maxCat, so catData must stay at or below maxCat; AddCategory and
			// loadCurrentCategories keep to that.
			catBg = new RBoxView[maxCat];
			catClose = new Image[maxCat];
			catLabel = new Label[maxCat];
			closeArea = new BoxView[maxCat];
			catData = new List<string[]>();

			for (int i = 0; i < maxCat; i++)
			{
				catBg[i] = new RBoxView
				{
					BackgroundColor = Color.FromHex("#6F86D6"),
					BorderRadius = gb.screenWidth,
				};
				catClose[i] = new Image
				{
					Source = ImageSource.FromFile("cancel_blue"),
				};
				catLabel[i] = new Label
				{
					FontSize = LayoutTools._h(11),
					FontFamily = gb.mediumFont,
				};
				closeArea[i] = new BoxView
				{
					BackgroundColor = Color.Transparent,
				};
			}

			closeSearchArea = new RBoxView{BackgroundColor = Color.Transparent};
			var next = new Image{Source = ImageSource.FromFile("next")};
			nextButton = new FootprintButton(
				next,
				LayoutTools._h(26),
				0
			);
			AllCategories = new List<CategoryData>();

		}

		/// <summary>
		/// Filters AllCategories by a case-insensitive substring match of the trimmed entry text
		/// against interest_item_search, drops any id already in catData, and shows the rest as
		/// {name, id} pairs. For example, " Art " matches any item whose search text contains
		/// "art". An empty result swaps the list for the feedback block.
		/// </summary>
		async void searchCategory()
		{
			// Returns with no change to the list when AllCategories is null.
			if (AllCategories == null) { return; }
			var searchEntryText = searchEntry.Text.Trim();
			var result = await Task.Run(async () =>
			{
				var catTemp = new List<string[]>();
				var allCatData = AllCategories.FindAll(X => X.interest_item_search.ToLower().Contains(searchEntryText.ToLower()));
				foreach (var item in catData)
				{
					allCatData.RemoveAll(X => X.interest_id == item[1]);
				}

				foreach (var elem in allCatData)
				{
					catTemp.Add(new string[] { elem.interest_name, elem.interest_id });
				}
				return catTemp;
			});
			if (result.Count <= 0) { showFeedbackView(); }
			else { hideFeedbackView(); }
			list.ItemsSource = result;
		}

		/// <summary>
		/// Children added later draw on top, so the background comes first, then the chip layer,
		/// then the main screen, and last the search layer, whose white searchBg covers everything
		/// beneath it.
		/// </summary>
		void addViews()
		{
			LayoutTools.addChildFitParent(this, bg, 0, 0, 1, 1);
			LayoutTools.addChildFitParent(this, categoryLayer, 0, 0, 1, 1);

			LayoutTools.addChild(this, title, LayoutTools._w(77), LayoutTools._h(28), LayoutTools._w(221), LayoutTools._h(43));
			LayoutTools.addChild(this, infoText, LayoutTools._w(47), LayoutTools._h(92), LayoutTools._w(281), LayoutTools._h(35));
            LayoutTools.addChild(this, selectedCatLabel, LayoutTools._w(47), LayoutTools._h(194), LayoutTools._w(283), LayoutTools._h(19));
			LayoutTools.addChild(this,searchIco, LayoutTools._w(55), LayoutTools._h(144), LayoutTools._w(16), LayoutTools._w(16));
            LayoutTools.addChild(this, line, LayoutTools._w(47), LayoutTools._h(166), LayoutTools._w(283), 1);
            // A transparent tap target over the search icon and underline, wider than the 16-unit
            // icon.
            LayoutTools.addChild(this, searchArea, LayoutTools._w(55), LayoutTools._h(144), LayoutTools._w(280), LayoutTools._w(16));
			LayoutTools.addChild(this,counterLabel , LayoutTools._w(47), LayoutTools._h(194), LayoutTools._w(283), LayoutTools._h(19));
			LayoutTools.addChild(this,noSelectedCategoriesText ,LayoutTools._w(0), LayoutTools._h(248), LayoutTools._w(LayoutTools.widthRef), LayoutTools._h(20));
			LayoutTools.addChild(this, nextButton, LayoutTools._w(274), LayoutTools._h(580), LayoutTools._w(56), LayoutTools._w(56));

			//search
			LayoutTools.addChildFitParent(this, searchBg, 0, 0, 1, 1);
			LayoutTools.addChild(this,closeSearch, LayoutTools._w(19), LayoutTools._h(44), LayoutTools._w(13), LayoutTools._w(13));
            // A 32-unit transparent tap target around the 13-unit close icon.
            LayoutTools.addChild(this, closeSearchArea, LayoutTools._w(9), LayoutTools._h(34), LayoutTools._w(32), LayoutTools._w(32));
            LayoutTools.addChild(this, noCatFoundLabel, LayoutTools._w(19), LayoutTools._h(222), LayoutTools._w(337), LayoutTools._h(143));
			LayoutTools.addChild(this,sendFeedback, LayoutTools._w(78), LayoutTools._h(433), LayoutTools._w(221), LayoutTools._w(38));
			LayoutTools.addChild(this, submitCategory, LayoutTools._w(78), LayoutTools._h(440), LayoutTools._w(221), LayoutTools._w(20));
			LayoutTools.addChild(this,searchTitle, LayoutTools._w(77), LayoutTools._h(28), LayoutTools._w(221), LayoutTools._h(43));
			LayoutTools.addChild(this, catCountLabel, LayoutTools._w(77), LayoutTools._h(51), LayoutTools._w(221), LayoutTools._h(43));
            LayoutTools.addChild(this, searchEntry, LayoutTools._w(19), LayoutTools._h(92), LayoutTools._w(337), LayoutTools._h(32));
			// The list starts at 137 scaled units and fills the remaining screen height.
			LayoutTools.addChild(this, list, LayoutTools._w(0), LayoutTools._h(137), gb.screenWidth, gb.screenHeight - LayoutTools._h(137));
		}

		void addListeners()
		{
			Core.addClick(closeSearchArea, hideSearch);
            Core.addClick(searchArea, showSearch);
			Core.addClick(sendFeedback, sendMail);
			nextButton.tap.Tapped += (sender, e) =>
			{
				nextAction();
			};
		}

		/// <summary>
		/// Asks for confirmation before leaving the app, then opens a mail link.
		/// </summary>
		async void sendMail(object sender, EventArgs e)
		{
			var yes = await Application.Current.MainPage.DisplayAlert("Open Email ?", "You will be leaving this app to open the redirected selection", "Yes", "No");
			if (yes) { 
				Device.OpenUri(new Uri("mailto:support@interests-app.example"));
			}
		}

		/// <summary>
		/// Hides the overlay and the search layer, clears the picks and the counter, and dims Next.
		/// A new categoriesReady makes a later isReady wait for the next dismiss.
		/// </summary>
		void initState()
		{
			Opacity = 0;
			IsVisible = false;
			foreach (var view in searchViews)
			{
				view.Opacity = 0;
				view.IsVisible = false;
			}
			searchEntry.Text = "";
			nextButton.Opacity = 0.3;
			enableNext = false;
			categoriesReady = new TaskCompletionSource<bool>();
			counterLabel.Text = "";
			catData.Clear();
			updateCategories();
		}

		/// <summary>
		/// The order of steps is: reset, hide the menu, make the view visible while it is still
		/// transparent, place the given picks, fetch all categories under the loading overlay, and
		/// only then fade in.
		/// </summary>
		public async Task show(CategoryData[] categoryData = null)
		{
			initState();
			await Core.hideMenu(true);
			IsVisible = true;
			await loadCurrentCategories(categoryData);
			await loadAllCategories();
			await this.FadeTo(1, Animations.duration);
		}

        /// <summary>
        /// Fetches every category for the session's user. A null list becomes an empty one, so the
        /// filters still run. On failure the server message is shown, and whatever list came back
        /// is still kept.
        /// </summary>
        async Task loadAllCategories() {
			var session = Storage.getSession();
			await Core.overlayVisible(true);
			var resp = await APIServices.getAllCategories(session.fp_user_id);
			await Core.overlayVisible(false);
            if(resp.Item1 == null) {
                AllCategories = new List<CategoryData>();
            } else {
                AllCategories = resp.Item1;
            }
			if (!resp.Item2.success) {
				await Core.showPopup(resp.Item2.message);
			}
		}

		/// <summary>
		/// Waits until dismiss completes categoriesReady. It then returns the picks as CategoryData
		/// if there are at least minCat, and null otherwise.
		/// </summary>
		public async Task<CategoryData[]> isReady()
		{
        
			if (categoriesReady != null)
			{
				await categoriesReady.Task;
			}
			if (catData != null & catData.Count >= minCat)
			{
				var outArray = new List<CategoryData>();
				foreach (var item in catData)
				{
					outArray.Add(new CategoryData()
					{
						interest_id = item[1],
                        interest_name = item[0],
					});
				}
				// Clearing here means a second call returns null until new picks are made.
				catData.Clear();updateCategories();
				return outArray.ToArray();
			}
			return null;

		}

		/// <summary>
		/// TrySetResult lets dismiss run more than once without throwing on a source that has
		/// already completed.
		/// </summary>
		public async Task dismiss() {
			searchEntry.Text = "";
            categoriesReady?.TrySetResult(true);
            await this.FadeTo(0, Animations.duration);
			IsVisible = false;
		}

		/// <summary>
		/// enableNext is cleared before the send so repeated taps during the request do nothing. It
		/// is set again only if the server refuses the picks.
		/// </summary>
		async void nextAction() {
            if (enableNext){
                enableNext = false;
                if (!await sendCategoryData()) { enableNext = true; return; }
                await dismiss();
                await Core.hideMenu(false);
                // When hosted in a ChartView, tells the parent that its overlay is no longer
                // active.
                if (Parent is ChartView) {
                    ((ChartView)Parent).activeOverlay = false;
                }
			}
		}

        /// <summary>
        /// Returns true without sending when fewer than minCat are picked, so nextAction still
        /// dismisses. Otherwise it sends the ids in catData order and returns false only when the
        /// server replies with a response code and refuses them.
        /// </summary>
        async Task<bool> sendCategoryData() {
            if (catData.Count < minCat)
            {
                return true;
            }
            var session = Storage.getSession();
            var ids = new String[catData.Count];
            for (int i = 0; i < catData.Count; i++)
            {
                ids[i] = catData[i][1];
            }
            await Core.overlayVisible(true);
            var dataSent = false;
            // Retries every 500 ms while no reply comes; a reply that refuses the picks shows the
            // server's message and keeps the screen open, with Next enabled again.
            while (!dataSent)
            {
                var resp = await APIServices.setCategories(session.fp_user_id, ids);
                await Core.overlayVisible(false);
                if (resp.Item1.success)
                {
                    dataSent = true;
					// On success the chart screen is refreshed before the overlay closes.
					await((App)Application.Current).refreshChartScreen();
                }
                else if (!string.IsNullOrEmpty(resp.Item1.responseCode))
                {
                    await Core.showPopup(resp.Item1.message);
                    return false;
                }
                else
                {
                    await Task.Delay(500);
                }
            }
            await Core.overlayVisible(false);
            return true;
        }

		/// <summary>
		/// Appends the given categories as {name, id} pairs. A list longer than maxCat is skipped
		/// whole, so 6 categories load none of them and the chip arrays stay in range.
		/// </summary>
		async Task loadCurrentCategories(CategoryData[] categoryData)
		{
			if (categoryData == null) { return; }
			var tempCat = new List<string[]>();
			foreach (var cat in categoryData)
			{
				tempCat.Add(new string[] { cat.interest_name, cat.interest_id });
			}
			if (tempCat.Count <= maxCat)
			{
				catData.AddRange(tempCat);
				updateCategories();
			}
		}

		/// <summary>
		/// The searchVisible flag makes repeated taps while the layer is open do nothing. Every
		/// search view is made visible, but the feedback block fades to 0, so the filter can fade
		/// it in later.
		/// </summary>
		async void showSearch()
		{
            if (searchVisible) { return; }
            searchVisible = true;
			var tasks = new List<Task>();
            searchEntry.Text = "";
			foreach (var view in searchViews)
			{
				view.IsVisible = true;
                if (view.Equals(sendFeedback) || view.Equals(noCatFoundLabel) || view.Equals(submitCategory))
                {
                    tasks.Add(view.FadeTo(0, Animations.duration));
                }
                else
                {
                    tasks.Add(view.FadeTo(1, Animations.duration));
                }
			}
            await Task.WhenAll(tasks);
            // Runs the filter on the entry just cleared, after the layer has faded in.
            searchCategory();
			list.InputTransparent = false;

		}

		/// <summary>
		/// Views are hidden only after the fade ends, so they do not vanish mid-animation. Clearing
		/// the text fires searchTextChanged once more.
		/// </summary>
		async void hideSearch()
		{
            if (!searchVisible) { return; }
            searchVisible = false;
			var tasks = new List<Task>();
			foreach (var view in searchViews)
			{
                tasks.Add(view.FadeTo(0, Animations.duration));
			}
			await Task.WhenAll(tasks);
			searchEntry.Text = "";
			foreach (var view in searchViews)
			{
				view.IsVisible = false;
			}
		}

		/// <summary>
		/// Adds a pick only when fewer than maxCat are held and the id is new, and then refilters
		/// so the added category leaves the list. The final check also runs after the "full" alert.
		/// Once count reaches maxCat (for example on the 5th pick), the user is told and the search
		/// layer closes.
		/// </summary>
		async Task AddCategory(string id,string categoryName)
		{
			if (catData.Count < maxCat)
			{
				if (catData.Find(X => X[1] == id) == null)
				{
					catData.Add(new string[] { categoryName, id });
					updateCategories();
					searchCategory();
				}
				else
				{
					await Application.Current.MainPage.DisplayAlert("Already added", "This category is already added on your interests", "ok");
				}
			}
			else
			{
				await Application.Current.MainPage.DisplayAlert("Interests full", "Your interest list is full, please remove one category and try again.", "ok");

			}
			if (catData.Count >= maxCat)
			{
                await Task.Delay(40);
				await Application.Current.MainPage.DisplayAlert("All Done", "Thanks for selecting your interests!", "Review");
				hideSearch();
			}

		}

		/// <summary>
		/// The index is captured when the chip is laid out, so the range check stops a stale index
		/// from removing the wrong entry or throwing.
		/// </summary>
		async void removeCategory(int index)
		{
            if (removeInProgress) { return; }
            removeInProgress = true;
			if (index >= 0 & index < catData.Count)
			{
                catData.RemoveAt(index);
                Device.BeginInvokeOnMainThread(updateCategories);
			}
            removeInProgress = false;
		}

		/// <summary>
		/// Rebuilds the chips from catData. Every pooled view is detached and its tap handlers
		/// cleared, so old handlers with old indexes do not pile up. Then one chip is added per
		/// pick, and Next and the counters are updated.
		/// </summary>
		void updateCategories()
		{
			int x = 0, y = 0;
			for (int i = 0; i < catBg.Length; i++)
			{
				categoryLayer.Children.Remove(catBg[i]);
				categoryLayer.Children.Remove(catLabel[i]);
				categoryLayer.Children.Remove(catClose[i]);
				categoryLayer.Children.Remove(closeArea[i]);
				closeArea[i].GestureRecognizers.Clear();
				catBg[i].Opacity = 0;
			}
			categoryLayer.ForceLayout();
			for (int i = 0; i < catData.Count; i++)
			{
				// Row is i / 2 and column is i % 2. For example, i = 4 gives row 2 and column 0,
				// at (catXi, catYi + 2·catYd).
				y = i / catMaxColums;
				x = i % catMaxColums;

				LayoutTools.addChild(categoryLayer, catBg[i], catXi + catXd * x, catYi + catYd * y, catW, catH);
				catLabel[i].Text = catData[i][0];
				LayoutTools.addChild(categoryLayer, catLabel[i], (catXi + catXd * x) + LayoutTools._w(4), catYi + catYd * y, catW - LayoutTools._w(22), catH);
				LayoutTools.addChild(categoryLayer, catClose[i], (catXi + LayoutTools._w(107) + catXd * x), (catYi + LayoutTools._h(16) + catYd * y), LayoutTools._w(8.32), LayoutTools._w(8.32));
				LayoutTools.addChild(categoryLayer, closeArea[i], (catXi + LayoutTools._w(100) + catXd * x), catYi + catYd * y, LayoutTools._w(26), catH);
				// A per-iteration copy, so each close handler removes its own slot rather than the
				// final loop value.
				int index = i;
                Core.addClick(closeArea[i], () =>
				{
					removeCategory(index);
				});
                catBg[i].FadeTo(1, 200);
			}
			// Next is enabled and shown fully opaque from 3 picks; below that it is disabled and
			// dimmed to 0.3.
			if (catData.Count >= minCat)
			{
				enableNext = true;
				nextButton.FadeTo(1, Animations.duration);
			}
			else
			{
				enableNext = false;
				nextButton.FadeTo(0.3, Animations.duration);
			}
			catCountLabel.Text = catData.Count.ToString() + "/" + maxCat.ToString() + "selected";
			selectedCatLabel.Text = "SELECTED(" + catData.Count.ToString() + "/" + maxCat.ToString() + ")";
			if (catData.Count <= 0) { 
				noSelectedCategoriesText.IsVisible = true;
			}
			else { noSelectedCategoriesText.IsVisible = false;}
		}

		/// <summary>
		/// Does the same filtering as searchCategory, run on each keystroke.
		/// </summary>
		async void searchTextChanged(object sender, TextChangedEventArgs e)
		{
            if (AllCategories == null) { return; }
            var searchEntryText = searchEntry.Text.Trim();
            // The picks are copied here, as the chips change them on the main thread.
            var picked = new List<string[]>(catData);
            var result = await Task.Run(() =>
			{
				var catTemp = new List<string[]>();
                // AllCategories is copied too, so the background filter reads its own list.
                var allCatData = new List<CategoryData>(AllCategories).FindAll(X => X.interest_item_search.ToLower().Contains(searchEntryText.ToLower()));
				foreach (var item in picked)
				{
					allCatData.RemoveAll(X => X.interest_id == item[1]);
				}

				foreach (var elem in allCatData)
				{
					catTemp.Add(new string[] { elem.interest_name, elem.interest_id });
				}
                return catTemp;
            });
            if (result.Count <= 0) { showFeedbackView(); }
			else { hideFeedbackView(); }
			list.ItemsSource = result;

		}

		/// <summary>
		/// The list fades out before the feedback block fades in. It is made input-transparent so
		/// its hidden rows cannot be tapped.
		/// </summary>
		async void showFeedbackView()
		{
			await list.FadeTo(0, Animations.duration, Easing.SinOut);
			sendFeedback.FadeTo(1, Animations.duration, Easing.SinOut);
			noCatFoundLabel.FadeTo(1, Animations.duration, Easing.SinOut);
			submitCategory.FadeTo(1, Animations.duration, Easing.SinOut);
			list.InputTransparent = true;
		}

		/// <summary>
		/// Reverses showFeedbackView and makes the list tappable again once its fade-in ends.
		/// </summary>
		async void hideFeedbackView()
		{
			sendFeedback.FadeTo(0, Animations.duration, Easing.SinOut);
			noCatFoundLabel.FadeTo(0, Animations.duration, Easing.SinOut);
			submitCategory.FadeTo(0, Animations.duration, Easing.SinOut);
			await list.FadeTo(1, Animations.duration, Easing.SinIn);
			list.InputTransparent = false;
		}

		/// <summary>
		/// The row is copied and the selection cleared so the same row can be picked again.
		/// Clearing fires this handler again, which the null check ends. After a Yes, the row's
		/// {name, id} is passed to AddCategory as (id, name).
		/// </summary>
		async void categorySelectedHandler(object sender, SelectedItemChangedEventArgs e)
		{
			if (((ListView)sender).SelectedItem == null) { return; }
			var selected = (((ListView)sender).SelectedItem as string[]).Clone() as string[];
			((ListView)sender).SelectedItem = null;
			var result = await Application.Current.MainPage.DisplayAlert(selected[0], "Do you want to add as interest?", "Yes", "No");
			if (result)
			{
				await AddCategory(selected[1], selected[0]);
			}
		}
	}
}
