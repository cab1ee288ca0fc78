namespace fenrator {
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Internals;
    using Microsoft.Maui.Graphics;
    using fenrator.Modules;

    public partial class MultiloadPage : ContentPage {
        private Label BackLabel;
        private Label chkAllOnboard;
        private CollectionView MultiloadEntriesListView;
        private Button SubmitButton;

        [MemberNotNull("BackLabel")]
        [MemberNotNull("chkAllOnboard")]
        [MemberNotNull("MultiloadEntriesListView")]
        [MemberNotNull("SubmitButton")]
        private void InitializeComponent() {
            var rootGrid = new Grid();
            var contentGrid = new Grid();
            BackLabel = new Label();
            chkAllOnboard = new Label();
            MultiloadEntriesListView = new CollectionView();
            SubmitButton = new Button();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("BackLabel", BackLabel);
            if (BackLabel.StyleId == null)
                BackLabel.StyleId = "BackLabel";
            nameScope.RegisterName("chkAllOnboard", chkAllOnboard);
            if (chkAllOnboard.StyleId == null)
                chkAllOnboard.StyleId = "chkAllOnboard";
            nameScope.RegisterName("MultiloadEntriesListView", MultiloadEntriesListView);
            if (MultiloadEntriesListView.StyleId == null)
                MultiloadEntriesListView.StyleId = "MultiloadEntriesListView";
            nameScope.RegisterName("SubmitButton", SubmitButton);
            if (SubmitButton.StyleId == null)
                SubmitButton.StyleId = "SubmitButton";

            Resources = new ResourceDictionary {
                { "b2c", new BoolToCheckboxConverter() },
                { "Uppercase", new ToUpperValueConverter() }
            };
            SetValue(Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetValue(BackgroundColorProperty, FindStaticResource("Color12"));

            rootGrid.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition(GridLength.Star) };
            rootGrid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            };

            Grid.SetColumn(BackLabel, 0);
            Grid.SetRow(BackLabel, 0);
            BackLabel.Text = "< Back";
            BackLabel.SetValue(Label.TextColorProperty, FindStaticResource("Color2"));
            BackLabel.FontSize = (double)FindStaticResource("Font-Big");
            BackLabel.HorizontalOptions = LayoutOptions.Start;
            BackLabel.Padding = new Thickness(10);
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += OnBackLabelTapped;
            BackLabel.GestureRecognizers.Add(backTap);
            rootGrid.Children.Add(BackLabel);

            Grid.SetColumn(contentGrid, 0);
            Grid.SetRow(contentGrid, 1);
            contentGrid.SetValue(BackgroundColorProperty, FindStaticResource("Color2"));
            contentGrid.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition(GridLength.Star) };
            contentGrid.Margin = new Thickness(10);
            contentGrid.Padding = new Thickness(10, 5);
            contentGrid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            };

            var headerLabel = new Label();
            Grid.SetColumn(headerLabel, 0);
            Grid.SetRow(headerLabel, 0);
            headerLabel.FontSize = (double)FindStaticResource("Font-Big");
            headerLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            var headerText = new FormattedString();
            var updateSpan = new Span { Text = "Update trip status to " };
            updateSpan.SetValue(Span.TextColorProperty, FindStaticResource("Color1"));
            headerText.Spans.Add(updateSpan);
            var statusSpan = new Span();
            statusSpan.SetBinding(Span.TextProperty, new Binding("SelectedStatusText"));
            statusSpan.SetValue(Span.TextColorProperty, FindStaticResource("Color1"));
            statusSpan.FontAttributes = FontAttributes.Bold;
            headerText.Spans.Add(statusSpan);
            var forTheSpan = new Span { Text = "  for the " };
            forTheSpan.SetValue(Span.TextColorProperty, FindStaticResource("Color1"));
            headerText.Spans.Add(forTheSpan);
            var followingSpan = new Span();
            followingSpan.SetBinding(Span.TextProperty, new Binding("FollowingOrSelected"));
            followingSpan.SetValue(Span.TextColorProperty, FindStaticResource("Color1"));
            headerText.Spans.Add(followingSpan);
            var clientsSpan = new Span { Text = " clients:" };
            clientsSpan.SetValue(Span.TextColorProperty, FindStaticResource("Color1"));
            headerText.Spans.Add(clientsSpan);
            headerLabel.FormattedText = headerText;
            contentGrid.Children.Add(headerLabel);

            var signatureButton = new Button();
            Grid.SetColumn(signatureButton, 0);
            Grid.SetRow(signatureButton, 1);
            signatureButton.HorizontalOptions = LayoutOptions.Center;
            signatureButton.Margin = new Thickness(0, 8);
            signatureButton.Padding = new Thickness(16, 4);
            signatureButton.Style = (Style)FindStaticResource("TripDetails-Sig-Button");
            signatureButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, 15);
            signatureButton.SetBinding(BackgroundColorProperty, new Binding("DriverSignatureButtonColor"));
            signatureButton.SetBinding(IsVisibleProperty, new Binding("DriverSignatureButtonVisible"));
            signatureButton.Text = "Driver Signature";
            signatureButton.ImageSource = ImageSource.FromFile("signature_icon.png");
            signatureButton.HeightRequest = (double)FindStaticResource("Sig-ButtonHeight-Multiload");
            signatureButton.Clicked += OnSignatureButtonClicked;
            contentGrid.Children.Add(signatureButton);

            var allOnboardBorder = new Border();
            Grid.SetColumn(allOnboardBorder, 0);
            Grid.SetRow(allOnboardBorder, 2);
            allOnboardBorder.SetBinding(IsVisibleProperty, new Binding("CanSelect"));
            allOnboardBorder.ClassId = "fraAllOnboard";
            allOnboardBorder.Padding = new Thickness(0);
            allOnboardBorder.Margin = new Thickness(0);
            allOnboardBorder.BackgroundColor = Colors.Transparent;
            allOnboardBorder.VerticalOptions = LayoutOptions.Start;
            var allOnboardTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            allOnboardTap.Tapped += ToggleCheckboxes;
            allOnboardBorder.GestureRecognizers.Add(allOnboardTap);

            var allOnboardLayout = new HorizontalStackLayout();
            chkAllOnboard.ClassId = "chkAllOnboard";
            chkAllOnboard.SetBinding(Label.TextProperty, new Binding("AllOnboard", BindingMode.OneWay, (IValueConverter)FindStaticResource("b2c")));
            chkAllOnboard.VerticalOptions = LayoutOptions.Center;
            chkAllOnboard.HorizontalOptions = LayoutOptions.Center;
            chkAllOnboard.SetValue(Label.FontFamilyProperty, FindStaticResource("FontAwesome-Regular"));
            chkAllOnboard.FontSize = (double)FindStaticResource("Font-Giant");
            chkAllOnboard.Margin = new Thickness(10, 0, 10, 0);
            chkAllOnboard.SetValue(Label.TextColorProperty, FindStaticResource("Color1"));
            chkAllOnboard.WidthRequest = 20;
            chkAllOnboard.InputTransparent = true;
            allOnboardLayout.Children.Add(chkAllOnboard);

            var selectAllLabel = new Label();
            selectAllLabel.SetBinding(Label.TextProperty, new Binding("SelectAllCaption"));
            selectAllLabel.SetValue(Label.TextColorProperty, FindStaticResource("Color1"));
            selectAllLabel.SetValue(Label.FontFamilyProperty, FindStaticResource("Montserrat-Regular"));
            selectAllLabel.FontSize = (double)FindStaticResource("Font-Big");
            selectAllLabel.VerticalOptions = LayoutOptions.Center;
            selectAllLabel.Margin = new Thickness(10, 5);
            allOnboardLayout.Children.Add(selectAllLabel);
            allOnboardBorder.Content = allOnboardLayout;
            contentGrid.Children.Add(allOnboardBorder);

            var separator = new BoxView();
            Grid.SetColumn(separator, 0);
            Grid.SetRow(separator, 3);
            separator.SetBinding(IsVisibleProperty, new Binding("CanSelect"));
            separator.HeightRequest = 2;
            separator.MinimumHeightRequest = 2;
            separator.SetValue(BoxView.ColorProperty, FindStaticResource("Color12"));
            contentGrid.Children.Add(separator);

            Grid.SetColumn(MultiloadEntriesListView, 0);
            Grid.SetRow(MultiloadEntriesListView, 4);
            MultiloadEntriesListView.SetValue(BackgroundColorProperty, FindStaticResource("Color2"));
            MultiloadEntriesListView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Entries"));
            MultiloadEntriesListView.Margin = new Thickness(0, 4);
            MultiloadEntriesListView.VerticalOptions = LayoutOptions.FillAndExpand;
            MultiloadEntriesListView.ItemTemplate = LoadDataTemplate();
            contentGrid.Children.Add(MultiloadEntriesListView);
            rootGrid.Children.Add(contentGrid);

            Grid.SetColumn(SubmitButton, 0);
            Grid.SetRow(SubmitButton, 2);
            SubmitButton.Margin = new Thickness(0, 0, 0, 10);
            SubmitButton.Text = "Submit";
            SubmitButton.SetValue(Button.FontFamilyProperty, FindStaticResource("Montserrat-SemiBold"));
            SubmitButton.FontSize = (double)FindStaticResource("Font-Large");
            SubmitButton.Style = (Style)FindStaticResource("Checklist-Submit");
            SubmitButton.WidthRequest = 200;
            SubmitButton.HeightRequest = 45;
            SubmitButton.MinimumWidthRequest = 200;
            SubmitButton.MinimumHeightRequest = 45;
            SubmitButton.HorizontalOptions = LayoutOptions.Center;
            rootGrid.Children.Add(SubmitButton);

            Content = rootGrid;
        }

        /// <summary>
        /// Page resources, such as the two converters, are checked first. A key found in neither
        /// throws from the application dictionary's indexer.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
