/*
 * Builds the profile screen as a RelativeLayout that shows the signed-in user's name, email and
 * photo from the stored session, and lets the user switch into an edit mode to change the name,
 * email, password and photo. The constructor creates every view, places it, wires the handlers and
 * then puts the page in its read-only state, while hide, inAnim and outAnim drive the entrance and
 * exit from outside. Editing runs from openEditHandler through setEditState(true). The photo
 * picker fills profileStream, and submitInfo validates with checkFields, calls
 * APIServices.SetProfile and writes the result back to the session before leaving edit mode. Four
 * bool flags keep edits, submits and picker sessions from overlapping.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static footprint.Animations;
using System.Collections.Generic;
using Xamarin.Auth;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace footprint.Pages
{
    /// <summary>
    /// Implements AnimInOut; inAnim, outAnim and hide are the public entry points for the page's
    /// entrance and exit.
    /// </summary>
    public class ProfileView : RelativeLayout, AnimInOut
    {
        // boxviews
        RBoxView bluBg;
        RBoxView photoBg;
        RBoxView editCancelBg;
        RBoxView cancelBg;
        /// <summary>
        /// Tinted rounded boxes that sit just behind the email, new-password and confirm-password
        /// entries while editing.
        /// </summary>
        RBoxView editField1;
        RBoxView editField2;
        RBoxView editField3;
        RBoxView editField4;
        /// <summary>
        /// Translucent pill behind nameField; it shares the exact rectangle of nameLable and
        /// nameField.
        /// </summary>
        RBoxView editFieldName;

        // images
        Image close;
        Image editProfileImage;

        // labels
        Label cancelEditLabel;
        Label nameLable;
        Label emailLabel;
        Label currentPassLabel;
        Label newPassLabel;
        Label confirmPassLabel;

        // entrys
        MyEntry currentPass;
        MyEntry newPass;
        MyEntry confirmPass;
        /// <summary>
        /// Editable copy of the name laid over nameLable; opacity decides which of the two the user
        /// sees.
        /// </summary>
        MyEntry nameField;
        MyEntry emailField;

        // others
        RoundedImage profilePhoto;
        RoundedImage defaultPhoto;

        /// <summary>
        /// Submit control shown only in edit mode; its tap recognizer is wired to submitInfo.
        /// </summary>
        FootprintButton editDone;
        Button editButton;
        Button manageSubsLabel;
        Button deleteAccount;

        Button manageSocialsAccountsButton;

        /// <summary>
        /// Full-page panels. Each panel's open handler checks the other's IsVisible, so one is not
        /// opened over the other.
        /// </summary>
        ManageSocialAccounts manageSocial;
        DeleteAccountView deleteAccountView;
        

        /// <summary>
        /// Becomes true only after setEditState(true) has finished its animations; submitInfo and
        /// the panel handlers read it.
        /// </summary>
        bool editState = false;
        /// <summary>
        /// Set for the whole of submitInfo so repeated taps on editDone don't send a second
        /// request.
        /// </summary>
        bool submitInProgress = false;
        /// <summary>
        /// Re-entry guard for setEditState; a call made while a transition runs returns at once and
        /// is dropped, not queued.
        /// </summary>
        bool setEditInProgress = false;
        /// <summary>
        /// Keeps a second action sheet from opening while a pick or capture is still running.
        /// </summary>
        bool showSelectPickInProgress = false;

        /// <summary>
        /// Holds the most recently picked photo, rewound to position 0. The ImageSource factories
        /// copy from it and submitInfo passes it to SetProfile, so it has to stay open. Null means
        /// no photo has been picked, and null is then what SetProfile receives.
        /// </summary>
        Stream profileStream = null;

        /// <summary>
        /// The order is required: addViews places the views createViews builds, addListeners
        /// attaches to them, and initiaState then hides the edit controls and fills the entries
        /// from the session.
        /// </summary>
        public ProfileView()
        {
            createViews();
            addViews();
            addListeners();
            initiaState();
        }

        private void createViews()
        {
            close = new Image { Source = "btnCloseModal" };

            bluBg = new RBoxView
            {
                BorderRadius = gb.screenHeight * 2,
                StartColor = gb.secondaryColor,
                EndColor = gb.mainColor

            };

            cancelEditLabel = new Label
            {
                Text = "CANCEL",
                FontFamily = gb.semiBoldFont,
                FontSize = LayoutTools._h(10)
            };

            cancelBg = new RBoxView { BackgroundColor = Color.White, BorderRadius = gb.screenWidth };


            photoBg = new RBoxView { BackgroundColor = Color.White, BorderRadius = gb.screenWidth };

            defaultPhoto = new RoundedImage { BorderRadius = gb.screenWidth, BackgroundColor = Color.Transparent };

            profilePhoto = new RoundedImage { BorderRadius = gb.screenWidth, BackgroundColor = Color.Transparent };

            nameLable = new Label
            {
                Text = "",
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(18)
            };

            manageSocialsAccountsButton = new Button()
            {
                CornerRadius = (int)LayoutTools._h(20),
                ImageSource = "btnSync",
                BackgroundColor = Color.White.MultiplyAlpha(0.3),
                Text = "MANAGE ACCOUNTS",
                FontFamily = gb.boldFont,
                FontSize = 13,
                TextColor = Color.White,
                Margin = 0,
                Padding = 0,
            };

            editProfileImage = new Image { Source = "profileImage" };


            editButton = new Button
            {
                Text = "Edit",
                TextColor = Color.White,
                FontSize = LayoutTools._h(11),
                FontFamily = gb.regularFont,
                CornerRadius = 5,
                BackgroundColor = Color.FromHex("#548EC7"),
            };

            manageSubsLabel = new Button
            {
                Text = "Subscription",
                TextColor = Color.White,
                FontSize = LayoutTools._h(11),
                FontFamily = gb.regularFont,
                CornerRadius = 5,
                BackgroundColor = Color.FromHex("#548EC7"),
            };

            deleteAccount = new Button
            {
                Text = "Delete Account",
                TextColor = Color.FromHex("#548EC7"),
                FontSize = LayoutTools._h(11),
                FontFamily = gb.regularFont,
                CornerRadius = 5,
                BorderWidth = 1,
                BorderColor = Color.FromHex("#548EC7"),
                BackgroundColor = Color.Transparent,
            };

            nameField = new MyEntry()
            {
                Text = "",
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = gb.boldFont,
                FontSize = LayoutTools._h(18)
            };

            currentPassLabel = new Label
            {
                Text = "Current password",
                FontSize = LayoutTools._h(10),
                TextColor = Color.FromHex("#3DAAE4"),
                HorizontalTextAlignment = TextAlignment.Start,
            };

            newPassLabel = new Label
            {
                Text = "New password",
                FontSize = LayoutTools._h(10),
                TextColor = Color.FromHex("#3DAAE4"),
                HorizontalTextAlignment = TextAlignment.Start,
            };

            confirmPassLabel = new Label
            {
                Text = "Confirm password",
                FontSize = LayoutTools._h(10),
                TextColor = Color.FromHex("#3DAAE4"),
                HorizontalTextAlignment = TextAlignment.Start,
            };

            emailLabel = new Label
            {
                Text = "Email",
                FontSize = LayoutTools._h(10),
                TextColor = Color.FromHex("#3DAAE4"),
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.NoWrap
            };

            // Holds a fixed mask string rather than any stored password; resetFields writes the
            // same string back.
            currentPass = new MyEntry()
            {
                Text = "*****",
                IsPassword = true
            };

            newPass = new MyEntry()
            {
                Text = "",
                IsPassword = true
            };

            confirmPass = new MyEntry()
            {
                Text = "",
                IsPassword = true
            };


            emailField = new MyEntry()
            {
                Text = "",
                FontSize = LayoutTools._h(10),
                Keyboard = Keyboard.Email,
                ellipsis = true
            };

            var editImage = new Image { Source = "accept" };

            // FootprintButton wraps the accept image; its tap recognizer is what addListeners
            // hooks to submitInfo.
            editDone = new FootprintButton(editImage, LayoutTools._h(26));



            editField1 = new RBoxView { BackgroundColor = Color.FromHex("#1A518AC9"), BorderRadius = LayoutTools._h(14) };
            editField2 = new RBoxView { BackgroundColor = Color.FromHex("#1A518AC9"), BorderRadius = LayoutTools._h(14) };
            editField3 = new RBoxView { BackgroundColor = Color.FromHex("#1A518AC9"), BorderRadius = LayoutTools._h(14) };
            editField4 = new RBoxView { BackgroundColor = Color.FromHex("#1A518AC9"), BorderRadius = LayoutTools._h(14) };
            editFieldName = new RBoxView { BackgroundColor = Color.White.MultiplyAlpha(0.1), BorderRadius = gb.screenWidth };

            manageSocial = new ManageSocialAccounts();

            deleteAccountView = new DeleteAccountView();
        }


        /// <summary>
        /// Each addChild passes the view, two position values and two size values, all passed
        /// through LayoutTools._w or _h. Children added later draw over earlier ones, and the
        /// stacked photo, name and edit layers depend on that order.
        /// </summary>
        private void addViews()
        {
            // The vertical position subtracts the same _w(505) used for the size, so the square's
            // lower edge lands at _h(348) whatever the screen width.
            LayoutTools.addChild(this, bluBg,
                -LayoutTools._w(66),
                LayoutTools._h(348) - LayoutTools._w(505),
                LayoutTools._w(505),
                LayoutTools._w(505));

            // cancelBg starts 6 units left of the label and is 12 units wider (54 against 42), so
            // it extends 6 units past the CANCEL label on each side.
            int margin = 20;
            LayoutTools.addChild(this, cancelBg,
                LayoutTools._w(margin - 6),
                LayoutTools._h(43),
                LayoutTools._w(54),
                LayoutTools._h(17));

            LayoutTools.addChild(this, cancelEditLabel,
                LayoutTools._w(margin),
                LayoutTools._h(43),
                LayoutTools._w(42),
                LayoutTools._h(17));

            // photoBg is 103 wide at 136/80 and the photos are 95 wide at 140/84, leaving a 4-unit
            // white ring around the photo.
            LayoutTools.addChild(this, photoBg,
                LayoutTools._w(136),
                LayoutTools._h(80),
                LayoutTools._w(103),
                LayoutTools._w(103));

            LayoutTools.addChild(this, defaultPhoto,
                LayoutTools._w(140),
                LayoutTools._h(84),
                LayoutTools._w(95),
                LayoutTools._w(95));

            LayoutTools.addChild(this, profilePhoto,
                LayoutTools._w(140),
                LayoutTools._h(84),
                LayoutTools._w(95),
                LayoutTools._w(95));

            // The x value is half of widthRef minus half the button width (130 / 2 = 65), which
            // centres the button on widthRef's midpoint. The three buttons share this x and sit 50
            // units apart vertically (384, 434, 484).
            int buttonWidth = 130;
            LayoutTools.addChild(this, editButton,
                LayoutTools._w(LayoutTools.widthRef / 2 - buttonWidth / 2),
                LayoutTools._h(384),
                LayoutTools._w(buttonWidth),
                LayoutTools._h(38));

            LayoutTools.addChild(this, manageSubsLabel,
                LayoutTools._w(LayoutTools.widthRef / 2 - buttonWidth / 2),
                LayoutTools._h(434),
                LayoutTools._w(buttonWidth),
                LayoutTools._h(38));

            LayoutTools.addChild(this, deleteAccount,
                LayoutTools._w(LayoutTools.widthRef / 2 - buttonWidth / 2),
                LayoutTools._h(484),
                LayoutTools._w(buttonWidth),
                LayoutTools._h(38));

            // editFieldName, nameLable and nameField share one rectangle; initiaState and
            // setEditState choose which one shows through opacity.
            LayoutTools.addChild(this, editFieldName,
                LayoutTools._w(77), 
                LayoutTools._h(195), 
                LayoutTools._w(221),
                LayoutTools._h(34));

            LayoutTools.addChild(this, nameLable,
                LayoutTools._w(77),
                LayoutTools._h(195),
                LayoutTools._w(221),
                LayoutTools._h(34));

            LayoutTools.addChild(this, nameField,
                LayoutTools._w(77),
                LayoutTools._h(195),
                LayoutTools._w(221),
                LayoutTools._h(34));

            // Same centring as the buttons above; 215 / 2 is integer division, giving 107.
            var buttonManageWidth = 215;
            LayoutTools.addChild(this, manageSocialsAccountsButton,
                LayoutTools._w(LayoutTools.widthRef / 2 - buttonManageWidth / 2),
                LayoutTools._h(262),
                LayoutTools._w(buttonManageWidth),
                LayoutTools._h(40));

          

            // Sits over the photo rectangle and is added after it, so in edit mode a tap on the
            // photo area reaches editProfileImage and opens the picker.
            LayoutTools.addChild(this, editProfileImage,
                LayoutTools._w(135.6),
                LayoutTools._h(80),
                LayoutTools._w(103),
                LayoutTools._w(103));

            LayoutTools.addChild(this, emailLabel,
                LayoutTools._w(47),
                LayoutTools._h(385),
                LayoutTools._w(118),
                LayoutTools._h(19));

            LayoutTools.addChild(this, newPassLabel,
                LayoutTools._w(47),
                LayoutTools._h(429),
                LayoutTools._w(118),
                LayoutTools._h(19));

            LayoutTools.addChild(this, confirmPassLabel,
                LayoutTools._w(47),
                LayoutTools._h(473),
                LayoutTools._w(118),
                LayoutTools._h(19));


            // Each box starts two units left of and one unit above its entry (173/381 against
            // 175/382), framing it.
            LayoutTools.addChild(this, editField1,
                LayoutTools._w(173),
                LayoutTools._h(381),
                LayoutTools._w(157),
                LayoutTools._h(23));

            LayoutTools.addChild(this, editField2,
                LayoutTools._w(173),
                LayoutTools._h(425),
                LayoutTools._w(157),
                LayoutTools._h(23));

            LayoutTools.addChild(this, editField3,
                LayoutTools._w(173),
                LayoutTools._h(469),
                LayoutTools._w(157),
                LayoutTools._h(23));

            LayoutTools.addChild(this, emailField,
                LayoutTools._w(175),
                LayoutTools._h(382),
                LayoutTools._w(157),
                LayoutTools._h(18));

            LayoutTools.addChild(this, newPass,
                LayoutTools._w(175),
                LayoutTools._h(426),
                LayoutTools._w(152),
                LayoutTools._h(18));

            LayoutTools.addChild(this, confirmPass,
                LayoutTools._w(175),
                LayoutTools._h(470),
                LayoutTools._w(152),
                LayoutTools._h(18));

            LayoutTools.addChild(this, editDone,
                LayoutTools._w(160),
                LayoutTools._h(578),
                LayoutTools._w(56),
                LayoutTools._w(56));

            // Both full-page panels are added last so they draw above everything else on the page.
            LayoutTools.addChildFitParent(this, manageSocial, 0, 0, 1, 1);

            LayoutTools.addChildFitParent(this, deleteAccountView, 0, 0, 1, 1);
        }

        /// <summary>
        /// Puts the page into view mode without animation, and runs once from the constructor.
        /// </summary>
        async void initiaState()
        {
            MyEntry[] entrys = new MyEntry[]
            {
                nameField,
                currentPass,
                newPass,
                confirmPass,
                emailField
            };

            View[] views1 = new View[]
            {
                nameLable,
                editButton,
                manageSubsLabel,
                deleteAccount,
            };


            View[] views2 = new View[]
            {
                cancelEditLabel,
                editField1,
                editField2,
                editField3,
                editField4,
                cancelBg,
                editFieldName,
                editProfileImage
            };

            cancelEditLabel.Text = "CANCEL";

            // Loads the name and email from the session into the entries before they are hidden.
            resetFields();

            // Entries are made input-transparent. nameField is fully transparent because nameLable
            // shows the name in view mode, while the other entries are only dimmed to 0.5.
            foreach (var entry in entrys)
            {
                entry.InputTransparent = true;
                if (entry != nameField)
                {
                    entry.Opacity = 0.5;
                }
                else entry.Opacity = 0;
            }

            foreach (var v in views1)
            {
                v.Opacity = 1;
            }
            foreach (var v in views2)
            {
                // The cancel label, edit boxes and photo-edit target are hidden and made
                // input-transparent so they can't be tapped outside edit mode.
                v.Opacity = 0;
                v.InputTransparent = true;
            }

            // editDone starts hidden at scale 0 so setEditState(true) can grow it with ScaleTo(1).
            editDone.IsVisible = false;
            editDone.Scale = 0;
        }

        /// <summary>
        /// Animates between view and edit mode. views holds the entries and cancel label being
        /// switched on or off, views1 the view-mode controls, and views2 the edit decorations. All
        /// animations start together, and editState flips only after Task.WhenAll, so handlers that
        /// read it see the old mode during the transition.
        /// </summary>
        async Task setEditState(bool edit)
        {
            if (setEditInProgress) return;
            setEditInProgress = true;
            View[] views = new View[]
            {
                cancelEditLabel,
                nameField,
                emailField,
                currentPass,
                newPass,
                confirmPass
            };

            View[] views1 = new View[]
            {
                nameLable,
                editButton,
                deleteAccount,
                manageSubsLabel
            };

            View[] views2 = new View[]
            {
                emailLabel,
                newPassLabel,
                confirmPassLabel,
                editField1,
                editField2,
                editField3,
                editField4,
                cancelBg,
                editFieldName,
                editProfileImage,
            };

            var tasks = new List<Task>();

            if (edit)
            {
                cancelEditLabel.Text = "Cancel";
                cancelEditLabel.TextColor = gb.secondaryColor;
                editDone.IsVisible = true;

                // Core.hideMenu joins the same task list, so the transition ends only when it and
                // every fade have completed.
                tasks.Add(Core.hideMenu(true));

                // FadeTo without a length uses the Xamarin.Forms default of 250 ms, while the
                // other groups use duration from the statically imported Animations.
                foreach (var v in views)
                {
                    v.InputTransparent = false;
                    v.IsVisible = true;
                    tasks.Add(v.FadeTo(1));
                }

                foreach (var v in views1)
                {
                    tasks.Add(v.FadeTo(0, duration));
                }

                foreach (var v in views2)
                {
                    tasks.Add(v.FadeTo(1, duration));
                    v.InputTransparent = false;
                }

                tasks.Add(editDone.ScaleTo(1, duration));
            }
            else
            {
                // resetFields runs first so unsaved typing is replaced with the session values
                // before the fields fade out. This is also how the session saved by submitInfo
                // reaches the entries.
                resetFields();
                tasks.Add(Core.hideMenu(false));

                foreach (var v in views)
                {
                    v.InputTransparent = true;
                    // The cast drops keyboard focus from each entry; the cancel label in the same
                    // array is skipped by the type test.
                    if (v is MyEntry)
                        ((MyEntry)v).Unfocus();
                    // nameField is not faded because nameLable fades back in over the same
                    // rectangle; nameField disappears only when IsVisible is cleared below.
                    if (v != nameField)
                        tasks.Add(v.FadeTo(0));
                }

                foreach (var v in views1)
                {
                    tasks.Add(v.FadeTo(1, duration));
                }

                foreach (var v in views2)
                {
                    tasks.Add(v.FadeTo(0, duration));
                }

                tasks.Add(editDone.ScaleTo(0, duration));
            }

            await Task.WhenAll(tasks);

            // IsVisible is cleared only after the fades so the controls don't vanish
            // mid-animation; in edit mode they were made visible up front.
            if (!edit)
            {
                foreach (var v in views)
                {
                    v.IsVisible = false;
                }
            }

            // The mode flag and the re-entry guard are updated together, once every animation in
            // either direction has finished.
            editDone.IsVisible = edit;
            editState = edit;
            setEditInProgress = false;
        }

        /// <summary>
        /// Restores the entries from Storage.getSession(): name and email from the session, the
        /// fixed mask for the current password, and empty new and confirm fields, which makes
        /// checkFields skip the password rules.
        /// </summary>
        void resetFields()
        {
            var session = Storage.getSession();

            currentPass.Text = "*****";
            newPass.Text = "";
            confirmPass.Text = "";
            nameField.Text = session.user_name;
            emailField.Text = session.user_email;

            emailField.Unfocus();
            nameField.Unfocus();
        }

        /// <summary>
        /// cancelEditLabel and editProfileImage are a Label and an Image with no Clicked event, so
        /// their taps go through Core.addClick.
        /// </summary>
        void addListeners()
        {
            Core.addClick(cancelEditLabel, closeEditHandler);
            editButton.Clicked += openEditHandler;
            manageSubsLabel.Clicked += manageSubscription;
            deleteAccount.Clicked += deleteAccountHandler;

            manageSocialsAccountsButton.Clicked += showManageAccountsAction;
            Core.addClick(editProfileImage, editProfileImageSelector);
            editDone.tap.Tapped += submitInfo;
        }

        /// <summary>
        /// The Task from showSelectPick is not awaited; the handler returns at once while the
        /// picker runs.
        /// </summary>
        void editProfileImageSelector(object sender, EventArgs e)
        {
            showSelectPick();
        }

        /// <summary>
        /// Asks for a photo source, raises the overlay, then picks or captures an image and stores
        /// it in profileStream and profilePhoto. Choosing Cancel, or dismissing the sheet, matches
        /// neither branch, so the method only hides the overlay and clears the guard. Android uses
        /// Xamarin.Essentials FilePicker and MediaPicker; other platforms use the IMediaManager
        /// dependency service.
        /// </summary>
        public async Task showSelectPick()
        {
            if (showSelectPickInProgress) return;
            showSelectPickInProgress = true;

            var action = await Application.Current.MainPage.DisplayActionSheet("Upload profile photo", "Cancel", null, new string[] { "Photo library", "Take Photo" }).ConfigureAwait(true);

            await Core.overlayVisible(true);

            await Task.Delay(250);

            MediaResult mediaResult = null;

            if (action == "Photo library")
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    try
                    {
                        var fileResult = await FilePicker.PickAsync(new PickOptions
                        {
                            FileTypes = FilePickerFileType.Images,
                            PickerTitle = "Select image(s)",
                        });

                        // A null result means the picker closed without a choice, and
                        // profileStream and the photo stay unchanged.
                        if (fileResult != null)
                        {
                            var stream = await fileResult.OpenReadAsync();
                            // Setting Position needs a seekable stream; if it isn't seekable the
                            // exception lands in the catch below.
                            stream.Position = 0;
                            Stream ms = new MemoryStream();
                            stream.CopyTo(ms);
                            ms.Position = stream.Position = 0;

                            // The previous pick is disposed before it is replaced, and
                            // profileStream then owns the newly opened stream.
                            profileStream?.Dispose();
                            profileStream = stream;
                            // The factory can be called more than once, so it never hands out
                            // profileStream itself. It copies profileStream into a fresh
                            // MemoryStream and rewinds both, which keeps profileStream at position
                            // 0 for the upload in submitInfo.
                            profilePhoto.Source = ImageSource.FromStream(() =>
                            {
                                if (profileStream == null) return null;
                                Stream imageStream = new MemoryStream();
                                profileStream.CopyTo(imageStream);
                                imageStream.Position = profileStream.Position = 0;
                                return imageStream;
                            });
                        }
                    }
                    catch(Exception ex)
                    {
                        // Each failure path hides the overlay and clears showSelectPickInProgress
                        // before returning; otherwise every later tap on the photo would be
                        // ignored.
                        await Core.overlayVisible(false);

                        showSelectPickInProgress = false;
                        return;
                    }

                }
                else
                {
                    try
                    {
                        // The MediaResult returned here is not used inside this branch; it is
                        // applied after both branches.
                        mediaResult = await DependencyService.Get<IMediaManager>()
                            .selectPictureAsync(true);
                    }
                    catch (Exception)
                    {
                        await Core.overlayVisible(false);

                        showSelectPickInProgress = false;
                        return;
                    }
                }
            }

            if (action == "Take Photo")
            {
                try
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // Same flow as the library branch: null means the capture was cancelled,
                        // and a result replaces profileStream through the same copy-on-read
                        // factory.
                        var photo = await MediaPicker.CapturePhotoAsync();

                        if (photo != null)
                        {
                            var stream = await photo.OpenReadAsync();
                            stream.Position = 0;
                            Stream ms = new MemoryStream();
                            stream.CopyTo(ms);
                            ms.Position = stream.Position = 0;

                            profileStream?.Dispose();
                            profileStream = stream;
                            profilePhoto.Source = ImageSource.FromStream(() =>
                            {
                                if (profileStream == null) return null;
                                Stream imageStream = new MemoryStream();
                                profileStream.CopyTo(imageStream);
                                imageStream.Position = profileStream.Position = 0;
                                return imageStream;
                            });
                        }
                    }
                    else
                    {
                        mediaResult = await DependencyService.Get<IMediaManager>()
                            .takePictureAsync(true);
                    }
                }
                catch (Exception)
                {
                    await Core.overlayVisible(false);

                    showSelectPickInProgress = false;
                    return;
                }
            }


            // Applies a dependency-service result only when it has an ImageStream and the platform
            // is iOS, so on any other non-Android platform a returned MediaResult leaves the photo
            // unchanged.
            if (mediaResult is { } && mediaResult.ImageStream is { } && Device.RuntimePlatform == Device.iOS)
            {
                profileStream?.Dispose();
                profileStream = mediaResult.ImageStream;
                profilePhoto.Source = ImageSource.FromStream(() =>
                {
                    if (profileStream == null) return null;
                    Stream stream = new MemoryStream();
                    profileStream.CopyTo(stream);
                    stream.Position = profileStream.Position = 0;
                    return stream;
                });
            }

            await Core.overlayVisible(false);

            showSelectPickInProgress = false;
        }

       /// <summary>
       /// Runs only in edit mode and only when no submit is active; checkFields shows its own popup
       /// when it rejects a field. The overlay stays up for the length of the request.
       /// </summary>
       async void submitInfo(object sender, EventArgs e)
        {
            if (submitInProgress | !editState) return;
            if (!checkFields()) return;

            submitInProgress = true;
            await Core.overlayVisible(true);

            var session = Storage.getSession();

            // The new password is sent untrimmed and is empty when unchanged. profileStream is
            // null unless a photo was picked. resp.Item1 carries success, data and message.
            var resp = await APIServices.SetProfile(
                session.fp_user_id,
                nameField.Text.Trim(),
                emailField.Text.Trim(),
                newPass.Text,
                profileStream
            );

            await Core.overlayVisible(false);

            if (resp.Item1.success)
            {
                session.user_name = nameField.Text.Trim();
                session.user_email = emailField.Text.Trim();
                // SelectToken returns null when data has no avatar_url, and in that case the
                // stored avatar and the shown photo stay as they are.
                var avatar_url = resp.Item1.data.SelectToken("avatar_url");

                if (avatar_url != null)
                {
                    session.avatar_url = avatar_url.Value<string>();
                    profilePhoto.Source = session.avatar_url;
                }

                // saveSession has to run before setEditState(false), because that call's
                // resetFields reads the session back into nameField and emailField.
                Storage.saveSession(session);
                nameLable.Text = session.user_name;
                emailField.Text = session.user_email;


                await Core.showPopup("Nice!", "Changes to your profile have been applied.");
                await setEditState(false);
            }
            else
            {
                // Edit mode is kept so the user can correct the fields and submit again.
                await Core.showPopup("Oops", resp.Item1.message);
            }

            submitInProgress = false;
        }

        /// <summary>
        /// Checks the name, then the email, then the passwords, and stops at the first failure with
        /// a popup and false.
        /// </summary>
        private bool checkFields()
        {
            if (!Core.checkPlainEntry(nameField.Text))
            {
                Core.showPopup("Check name field and try again.");
                return false;
            }

            if(!Core.checkEmailEntry(emailField.Text))
            {
                Core.showPopup("Check email field and try again.");
                return false;
            }


            // !(A & B) is true when either field has text. For example, a new password "x" with an
            // empty confirmation enters the block and is checked field by field and for equality.
            // When both fields are empty the password rules are skipped and the check passes.
            if (!(string.IsNullOrEmpty(newPass.Text) & string.IsNullOrEmpty(confirmPass.Text)))
            {
                if (!Core.checkPlainEntry(newPass.Text))
                {
                    Core.showPopup("Check new password field and try again.");
                    return false;
                }
                if (!Core.checkPlainEntry(confirmPass.Text))
                {
                    Core.showPopup("Check Confirm password field and try again.");
                    return false;
                }

                // String == is an ordinal, case-sensitive comparison, so "Abc" and "abc" do not
                // match.
                if (!(confirmPass.Text == newPass.Text))
                {
                    Core.showPopup("Passwords do not match.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the social accounts panel only outside edit mode and while the delete panel is
        /// hidden, calling islogin(false) on it before its entrance animation.
        /// </summary>
        async void showManageAccountsAction(object sender, EventArgs e)
        {
            if (!editState & !deleteAccountView.IsVisible)
            {
                manageSocial.islogin(false);
                await manageSocial.inAnim();
            }
        }

        /// <summary>
        /// Same rule as showManageAccountsAction: the delete panel opens only outside edit mode and
        /// while the social panel is hidden.
        /// </summary>
        async void deleteAccountHandler(object sender, EventArgs e)
        {
            if (!editState & !manageSocial.IsVisible)
            {
                await deleteAccountView.inAnim();
            }
        }

        /// <summary>
        /// Puts the page into the start state for inAnim without animating. The edit labels go
        /// transparent, the entries are hidden, the three buttons are pushed down by
        /// gb.screenHeight, and the header views and bluBg drop to scale 0; inAnim reverses each of
        /// these.
        /// </summary>
        public void hide()
        {
            var tasks = new List<Task>();

            View[] views1 = new View[]
            {
                editFieldName,
                confirmPassLabel,
                emailLabel,
                newPassLabel,
                currentPassLabel,
            };

            foreach (var v in views1)
            {
                v.Opacity = 0;
            }

            View[] views2 = new View[]
            {
                emailField,
                currentPass,
                newPass,
                confirmPass
            };

            // The loop variable type casts each element, and every item in views2 is a MyEntry.
            foreach (MyEntry v in views2)
            {
                v.IsVisible = false;
                v.Opacity = 0;
            }

            View[] views3 = new View[]
            {
                editButton,
                manageSubsLabel,
                deleteAccount
            };

            foreach (var v in views3)
            {
                v.TranslationY = gb.screenHeight;
            }

            View[] views = new View[]
            {
                close,
                photoBg,
                defaultPhoto,
                profilePhoto,
                nameLable,
                manageSocialsAccountsButton
            };

            foreach (var v in views)
            {
                v.Scale = 0;
            }

            bluBg.Scale = 0;
        }

        /// <summary>
        /// Awaiting keeps this handler running until the transition ends; a tap during a running
        /// transition is dropped by setEditState's guard.
        /// </summary>
        async void closeEditHandler(object sender, EventArgs e)
        {
            await setEditState(false);

        }


        async void openEditHandler(object sender, EventArgs e)
        {
            await setEditState(true);
        }

        /// <summary>
        /// Unlike resetFields, also sets nameLable and points profilePhoto at the stored
        /// avatar_url, which replaces any picked photo on screen but leaves profileStream as it is.
        /// </summary>
        private void loadData()
        {
            var session = Storage.getSession();


            nameLable.Text = nameField.Text = session.user_name;
            emailField.Text = session.user_email;
            profilePhoto.Source = session.avatar_url;
        }

        /// <summary>
        /// Loads session data, then plays three stages, each waiting for the one before it: bluBg
        /// scales up, the header views scale up together, and then the three buttons slide back to
        /// their resting place.
        /// </summary>
        public async Task inAnim(bool reload = true)
        {
            loadData();

            await Task.Delay(50);

            await bluBg.ScaleTo(1, duration, Easing.CubicOut);

            View[] views = new View[]
            {
                close,
                cancelEditLabel,
                photoBg,
                defaultPhoto,
                profilePhoto,
                nameLable,
                manageSocialsAccountsButton
            };

            var tasks = new List<Task>();

            foreach (var v in views)
            {
                tasks.Add(v.ScaleTo(1, duration, Easing.CubicOut));
            }

            await Task.WhenAll(tasks);

            tasks.Clear();

            View[] views1 = new View[]
            {
                editButton,
                manageSubsLabel,
                deleteAccount
            };

            // Each pass waits 100 ms before starting its slide, so the first button starts after
            // 100 ms and the third after 300 ms; WhenAll then waits for the last slide to end.
            foreach (var v in views1)
            {
                await Task.Delay(100);
                v.IsVisible = true;
                tasks.Add(v.TranslateTo(0, 0, duration, Easing.CubicOut));
            }

            await Task.WhenAll(tasks);

            View[] views2 = new View[]
            {

            };

            foreach (var v in views2)
            {
                tasks.Add(v.FadeTo(1, duration));
            }

            View[] entrys = new View[]
            {
                currentPass,
                newPass,
                confirmPass,
                emailField,
                nameField,
            };

            // Leaves no entry focused after the page appears.
            foreach (MyEntry entry in entrys)
            {
                entry.Unfocus();
            }
        }

        /// <summary>
        /// Reverses inAnim: the buttons slide down by gb.screenHeight with the same 100 ms stagger,
        /// the header views then scale to 0 together, and bluBg shrinks last.
        /// </summary>
        public async Task outAnim()
        {
            var tasks = new List<Task>();

            View[] views2 = new View[]
            {

            };

            View[] views3 = new View[]
            {

            };

            foreach (var v in views2)
            {
                tasks.Add(v.FadeTo(0, duration));
            }

            foreach (var v in views3)
            {
                tasks.Add(v.FadeTo(0, duration));
            }

            await Task.WhenAll(tasks);
            tasks.Clear();

            View[] views1 = new View[]
            {
                editButton,
                manageSubsLabel,
                deleteAccount
            };

            foreach (var v in views1)
            {
                await Task.Delay(100);
                tasks.Add(v.TranslateTo(0, gb.screenHeight, duration, Easing.CubicOut));
            }

            await Task.WhenAll(tasks);
            tasks.Clear();

            View[] views = new View[]
            {
                 close,
                 cancelEditLabel,
                 photoBg,
                 defaultPhoto,
                 profilePhoto,
                 nameLable,
                 manageSocialsAccountsButton
            };

            foreach (var v in views)
            {
                tasks.Add(v.ScaleTo(0, duration, Easing.CubicOut));
            }

            await Task.WhenAll(tasks);

            await bluBg.ScaleTo(0, duration, Easing.CubicOut);
        }

        /// <summary>
        /// On Android and iOS, asks for confirmation and then opens the platform store's
        /// subscription page through Device.OpenUri. On any other platform the switch matches no
        /// case and the tap does nothing. Unlike the panel handlers, this one does not check
        /// editState.
        /// </summary>
        async void manageSubscription(object sender, EventArgs e)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Manage Subscription",
                     "You will be redirect to the PlayStore.", "Continue", "Cancel"))
                    {
                        Device.OpenUri(new Uri("https://play.google.com/store/account/subscriptions?package=com.talvador.footprint"));
                    }
                    break;
                case Device.iOS:
                    if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Manage Subscription",
                        "You will be redirect to the AppsStore.", "Continue", "Cancel"))
                    {
                        Device.OpenUri(new Uri("https://apps.apple.com/account/subscriptions"));
                    }
                    break;
            }          
        }
    }
}
