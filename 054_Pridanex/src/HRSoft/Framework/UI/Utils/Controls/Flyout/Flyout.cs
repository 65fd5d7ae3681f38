using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

using Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout.Placement;

namespace Pridanex.HRSoft.Framework.UI.Utils.Controls.Flyout
{
	/// <summary>
	/// The class Flyout represents a overlay with visual indicator (Arrow).
	/// </summary>
	[Description( "The class Flyout represents a overlay with visual indicator (Arrow)." )]
	[ContentProperty( "Content" )]
	[StyleTypedProperty( Property = "FlyoutItemStyle", StyleTargetType = typeof( FlyoutItem ) )]
	public class Flyout : FrameworkElement
	{
		#region Public Constants

		/// <summary>
		/// The category name for the Flyout properties.
		/// </summary>
		public const string PropertyCategory = "DORTELIN Flyout Properties";

		#endregion Public Constants

		#region Public Events

		/// <summary>
		/// This event will be send if the Flyout is closed.
		/// </summary>
		[Description( "This event occurs when the flyout is closed." )]
		public event ClosedEventHandler Closed
		{
			add { AddHandler( ClosedEvent, value ); }
			remove { RemoveHandler( ClosedEvent, value ); }
		}

		/// <summary>
		/// This event will be send if the Flyout is open.
		/// </summary>
		[Description( "This event occurs when the flyout is open." )]
		public event OpendedEventHandler Opended
		{
			add { AddHandler( OpendedEvent, value ); }
			remove { RemoveHandler( OpendedEvent, value ); }
		}

		#endregion Public Events

		#region Public Delegates

		/// <summary>
		/// The ClosedEventHandler is the function signature for FlyoutClosed events.
		/// </summary>
		/// <param name="sender">The sender entity of this event.</param>
		/// <param name="args">The routed event arguments.</param>
		public delegate void ClosedEventHandler( object sender, RoutedEventArgs args );

		/// <summary>
		/// The OpendedEventHandler is the function signature for FlyoutOpended events.
		/// </summary>
		/// <param name="sender">The sender entity of this event.</param>
		/// <param name="args">The routed event arguments.</param>
		public delegate void OpendedEventHandler( object sender, RoutedEventArgs args );

		#endregion Public Delegates

		#region Public Properties

		/// <summary>
		/// The dependency property for ComputedIsMouseOver.
		/// </summary>
		public static readonly DependencyProperty ComputedIsMouseOverProperty = DependencyProperty.Register( "ComputedIsMouseOver", typeof( bool ), typeof( Flyout ),
			new FrameworkPropertyMetadata( false ) );

		/// <summary>
		/// The dependency property for Content.
		/// </summary>
		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register( "Content", typeof( object ), typeof( Flyout ),
			new FrameworkPropertyMetadata( null ) );

		/// <summary>
		/// The dependency property for ContentTemplate.
		/// </summary>
		public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register( "ContentTemplate", typeof( DataTemplate ), typeof( Flyout ),
			new FrameworkPropertyMetadata( null ) );

		/// <summary>
		/// The dependency property for DimmerBackground.
		/// </summary>
		public static readonly DependencyProperty DimmerBackgroundProperty = DependencyProperty.Register( "DimmerBackground", typeof( Brush ), typeof( Flyout ),
			new FrameworkPropertyMetadata( new SolidColorBrush( Colors.Transparent ) ) );

		/// <summary>
		/// The dependency property for FlyoutItemStyle.
		/// </summary>
		public static readonly DependencyProperty FlyoutItemStyleProperty = DependencyProperty.Register( "FlyoutItemStyle", typeof( Style ), typeof( Flyout ),
			new FrameworkPropertyMetadata( null ) );

		/// <summary>
		/// The dependency property for the horizontal offset.
		/// </summary>
		public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register( "HorizontalOffset", typeof( int ), typeof( Flyout ),
			new FrameworkPropertyMetadata( 0 ) );

		/// <summary>
		/// The dependency property for Icon.
		/// </summary>
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register( "Icon", typeof( object ), typeof( Flyout ),
			new FrameworkPropertyMetadata( null ) );

		/// <summary>
		/// The dependency property for the closeable by click state.
		/// </summary>
		public static readonly DependencyProperty IsCloseableByClickProperty = DependencyProperty.Register( "IsCloseableByClick", typeof( bool ), typeof( Flyout ),
			new FrameworkPropertyMetadata( false ) );

		/// <summary>
		/// The dependency property for the ContextMenu mode.
		/// </summary>
		public static readonly DependencyProperty IsContextMenuProperty = DependencyProperty.Register( "IsContextMenu", typeof( bool ), typeof( Flyout ),
			new FrameworkPropertyMetadata( false ) );

		/// <summary>
		/// The dependency property for Title.
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register( "Title", typeof( object ), typeof( Flyout ),
			new FrameworkPropertyMetadata( null ) );

		/// <summary>
		/// The dependency property for the open state.
		/// </summary>
		public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register( "IsOpen", typeof( bool ), typeof( Flyout ),
			new FrameworkPropertyMetadata( false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged ) );

		/// <summary>
		/// The dependency property for the Placement.
		/// </summary>
		public static readonly DependencyProperty PlacementModeProperty = DependencyProperty.Register( "PlacementMode", typeof( FlyoutPlacementMode ), typeof( Flyout ),
			new FrameworkPropertyMetadata( FlyoutPlacementMode.Bottom, OnPlacementModeChanged ) );

		/// <summary>
		/// The dependency property for the modal mode.
		/// </summary>
		public static readonly DependencyProperty IsModalProperty = DependencyProperty.Register( "IsModal", typeof( bool ), typeof( Flyout ),
			new FrameworkPropertyMetadata( true ) );

		/// <summary>
		/// The dependency property for PlacementHost.
		/// </summary>
		public static readonly DependencyProperty PlacementHostProperty = DependencyProperty.Register( "PlacementHost", typeof( FrameworkElement ), typeof( Flyout ),
			new FrameworkPropertyMetadata( null ) );

		/// <summary>
		/// The dependency property for the PlacementMargin.
		/// </summary>
		public static readonly DependencyProperty PlacementMarginProperty = DependencyProperty.Register( "PlacementMargin", typeof( double ), typeof( Flyout ),
			new FrameworkPropertyMetadata( 5d ) );

		/// <summary>
		/// The dependency property for PlacementTarget.
		/// </summary>
		public static readonly DependencyProperty PlacementTargetProperty = DependencyProperty.Register( "PlacementTarget", typeof( FrameworkElement ), typeof( Flyout ),
			new FrameworkPropertyMetadata( null ) );

		/// <summary>
		/// The dependency property for the vertical offset.
		/// </summary>
		public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register( "VerticalOffset", typeof( int ), typeof( Flyout ),
			new FrameworkPropertyMetadata( 0 ) );

		/// <summary>
		/// The dependency property for IsFormLayoutElementEditing.
		/// </summary>
		public static readonly DependencyProperty IsFormLayoutElementEditingProperty = DependencyProperty.Register( "IsFormLayoutElementEditing", typeof( bool ), typeof( Flyout ),
			new FrameworkPropertyMetadata( false, OnIsFormLayoutElementEditingChanged ) );

		/// <summary>
		/// Represents the Close command.
		/// No action is associated with this command.
		/// This command can be used to indicate dismiss handling in user interface logic.
		/// </summary>
		public static readonly RoutedCommand CloseCommand = new RoutedCommand( "CloseCommand", typeof( Flyout ) );

		/// <summary>
		/// The FlyoutClosedEvent is the routed event for Flyout closed.
		/// </summary>
		public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent(
			"Closed", RoutingStrategy.Bubble, typeof( ClosedEventHandler ), typeof( Flyout ) );

		/// <summary>
		/// The dependency property for IsAttachedOnFormLayoutContainer.
		/// We need this property for FormEditor modal Flyouts.
		/// </summary>
		public static readonly DependencyProperty IsAttachedOnFormLayoutContainerProperty = DependencyProperty.Register( "IsAttachedOnFormLayoutContainer", typeof( bool ), typeof( Flyout ),
			new FrameworkPropertyMetadata( false ) );

		/// <summary>
		/// Represents the mode which indicates whether the flyout is open.
		/// </summary>
		public static readonly DependencyProperty IsFlyoutOpenProperty = DependencyProperty.RegisterAttached( "IsFlyoutOpen", typeof( bool ), typeof( Flyout ),
			new FrameworkPropertyMetadata( false ) );

		/// <summary>
		/// The FlyoutOpendedEvent is the routed event for Flyout opended.
		/// </summary>
		public static readonly RoutedEvent OpendedEvent = EventManager.RegisterRoutedEvent(
			"Opended", RoutingStrategy.Bubble, typeof( OpendedEventHandler ), typeof( Flyout ) );

#endregion Public Properties

		#region Private Fields

		/// <summary>
		/// This list is shared by every Flyout in the process. It holds only flyouts opened with
		/// IsContextMenu set, and each one removes itself when its close delay ends or when it is unloaded.
		/// </summary>
		private static readonly List<Flyout> OpenedFlyoutsAsContextMenu = new List<Flyout>();

		private bool closeAnimation;
		private FlyoutAdorner currentFlyoutAdorner;
		private FlyoutItem currentFlyoutItem;
		private FrameworkElement currentHostElement;
		private AdornerLayer currentHostElementAdornerLayer;
		private FrameworkElement currentPlacementTarget;
		private bool isLoaded;
		/// <summary>
		/// This is true from an unload that happened while IsOpen was set until the next close.
		/// While it is true, Show does not raise Opended.
		/// </summary>
		private bool isLoadedAferUnloadedAndIsOpen;
		private bool isOpenInternal;
		private FlyoutPlacementMode lastSuccesPlacementMode;
		private FlyoutPlacementMode[] placementModes;
		/// <summary>
		/// This counts Show requests that arrived while open or closing. DelayCloseTimerTick
		/// replays one of them per close.
		/// </summary>
		private int showCounter;

		#endregion Private Fields


		#region Public Constructors

		/// <summary>
		/// Creates a new instance of the Flyout class.
		/// </summary>
		public Flyout()
		{
			showCounter = 0;
			closeAnimation = false;
			isOpenInternal = false;
			isLoaded = false;
			isLoadedAferUnloadedAndIsOpen = false;

			// The Flyout element takes no layout space. What the user sees lives in the adorner on
			// the host.
			Height = 0;
			Width = 0;

			lastSuccesPlacementMode = FlyoutPlacementMode.Bottom;
			UpdatePlacementModes( FlyoutPlacementMode.Bottom );

			Loaded += FlyoutLoaded;
			Unloaded += FlyoutUnloaded;
		}

		#endregion Public Constructors


		#region Public Properties

		/// <summary>
		/// Gets or sets the mouse over of the flyout item.
		/// </summary>
		[Description( "Gets or sets the mouse over of the flyout item." )]
		[Category( PropertyCategory )]
		public bool ComputedIsMouseOver
		{
			get { return (bool)GetValue( ComputedIsMouseOverProperty ); }
			set { SetValue( ComputedIsMouseOverProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the content.
		/// </summary>
		[Description( "Gets or sets a content." )]
		[Category( PropertyCategory )]
		public object Content
		{
			get { return GetValue( ContentProperty ); }
			set { SetValue( ContentProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the content template.
		/// </summary>
		[Description( "Gets or sets a data template for the content." )]
		[Category( PropertyCategory )]
		public DataTemplate ContentTemplate
		{
			get { return (DataTemplate)GetValue( ContentTemplateProperty ); }
			set { SetValue( ContentTemplateProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the current FlyoutAdorner.
		/// </summary>
		public FlyoutAdorner CurrentFlyoutAdorner
		{
			get { return currentFlyoutAdorner; }
			set
			{
				// The dimmer handler was attached only when the adorner was modal, so it is
				// detached under the same condition. IsModal is copied into the adorner when it is
				// attached, so changing Flyout.IsModal later does not affect the adorner that is
				// already open.
				if( currentFlyoutAdorner != null )
				{
					if( currentFlyoutAdorner.IsModal )
						currentFlyoutAdorner.Dimmer.MouseLeftButtonUp -= DimmerMouseLeftButtonUp;

					BindingOperations.ClearBinding( currentFlyoutAdorner.Dimmer, Border.BackgroundProperty );
					currentFlyoutAdorner.Content = null;
				}

				currentFlyoutAdorner = value;

				if( currentFlyoutAdorner != null )
				{
					currentFlyoutAdorner.IsModal = IsModal;

					if( currentFlyoutAdorner.IsModal )
						currentFlyoutAdorner.Dimmer.MouseLeftButtonUp += DimmerMouseLeftButtonUp;

					var binding = new Binding( "DimmerBackground" ) { Source = this };
					currentFlyoutAdorner.Dimmer.SetBinding( Border.BackgroundProperty, binding );
					currentFlyoutAdorner.Content = CurrentFlyoutItem;
					// The content starts invisible, and only the deferred placement pass sets the
					// opacity back to 1.
					currentFlyoutAdorner.ContentPresenter.Opacity = 0;
				}
			}
		}

		/// <summary>
		/// Gets or sets a background color for the dimmer.
		/// </summary>
		[Description( "Gets or sets a background color for the dimmer." )]
		[Category( PropertyCategory )]
		public Brush DimmerBackground
		{
			get { return (Brush)GetValue( DimmerBackgroundProperty ); }
			set { SetValue( DimmerBackgroundProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the FlyoutItemStyle.
		/// </summary>
		[Description( "Gets or sets a style for the flyout item." )]
		[Category( PropertyCategory )]
		public Style FlyoutItemStyle
		{
			get { return (Style)GetValue( FlyoutItemStyleProperty ); }
			set { SetValue( FlyoutItemStyleProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the horizontal offset.
		/// </summary>
		[Description( "Gets or sets the horizontal offset." )]
		[Category( PropertyCategory )]
		public int HorizontalOffset
		{
			get { return (int)GetValue( HorizontalOffsetProperty ); }
			set { SetValue( HorizontalOffsetProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the icon.
		/// </summary>
		[Description( "Gets or sets a icon." )]
		[Category( PropertyCategory )]
		public object Icon
		{
			get { return GetValue( IconProperty ); }
			set { SetValue( IconProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the IsAttachedOnFormLayoutContainer.
		/// Is the Flyout attached on FormLayoutContainer layer?
		/// </summary>
		[Description( "Gets or sets the IsAttachedOnFormLayoutContainer." )]
		[Category( PropertyCategory )]
		public bool IsAttachedOnFormLayoutContainer
		{
			get { return (bool)GetValue( IsAttachedOnFormLayoutContainerProperty ); }
			set { SetValue( IsAttachedOnFormLayoutContainerProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the if is closeable by click.
		/// </summary>
		[Description( "Gets or sets the if is closeable by click." )]
		[Category( PropertyCategory )]
		public bool IsCloseableByClick
		{
			get { return (bool)GetValue( IsCloseableByClickProperty ); }
			set { SetValue( IsCloseableByClickProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the context menu mode.
		/// </summary>
		[Description( "Gets or sets modal mode." )]
		[Category( PropertyCategory )]
		public bool IsContextMenu
		{
			get { return (bool)GetValue( IsContextMenuProperty ); }
			set { SetValue( IsContextMenuProperty, value ); }
		}		

		/// <summary>
		/// Gets or sets the IsFormLayoutElementEditing Property.
		/// This is a helper (special) property for FormEditor SelecationFrames!
		/// </summary>
		[Description( "Gets or sets the IsFormLayoutElementEditing Property." )]
		[Category( PropertyCategory )]
		public bool IsFormLayoutElementEditing
		{
			get { return (bool)GetValue( IsFormLayoutElementEditingProperty ); }
			set { SetValue( IsFormLayoutElementEditingProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the modal mode.
		/// </summary>
		[Description( "Gets or sets modal mode." )]
		[Category( PropertyCategory )]
		public bool IsModal
		{
			get { return (bool)GetValue( IsModalProperty ); }
			set { SetValue( IsModalProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the open state.
		/// </summary>
		[Description( "Gets or sets open state." )]
		[Category( PropertyCategory )]
		public bool IsOpen
		{
			get { return (bool)GetValue( IsOpenProperty ); }
			set { SetValue( IsOpenProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the host of the flyout.
		/// </summary>
		[Description( "Gets or sets the host of the flyout." )]
		[Category( PropertyCategory )]
		public FrameworkElement PlacementHost
		{
			get { return (FrameworkElement)GetValue( PlacementHostProperty ); }
			set { SetValue( PlacementHostProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the PlacementMargin.
		/// </summary>
		[Description( "Gets or sets a margin for the placement calculations." )]
		[Category( PropertyCategory )]
		public double PlacementMargin
		{
			get { return (double)GetValue( PlacementMarginProperty ); }
			set { SetValue( PlacementMarginProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the placement mode.
		/// </summary>
		[Description( "Gets or sets the placement mode." )]
		[Category( PropertyCategory )]
		public FlyoutPlacementMode PlacementMode
		{
			get { return (FlyoutPlacementMode)GetValue( PlacementModeProperty ); }
			set { SetValue( PlacementModeProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the placement target.
		/// </summary>
		[Description( "Gets or sets the placement target." )]
		[Category( PropertyCategory )]
		public FrameworkElement PlacementTarget
		{
			get { return (FrameworkElement)GetValue( PlacementTargetProperty ); }
			set { SetValue( PlacementTargetProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		[Description( "Gets or sets a title." )]
		[Category( PropertyCategory )]
		public object Title
		{
			get { return GetValue( TitleProperty ); }
			set { SetValue( TitleProperty, value ); }
		}

		/// <summary>
		/// Gets or sets the vertical offset.
		/// </summary>
		[Description( "Gets or sets the vertical offset." )]
		[Category( PropertyCategory )]
		public int VerticalOffset
		{
			get { return (int)GetValue( VerticalOffsetProperty ); }
			set { SetValue( VerticalOffsetProperty, value ); }
		}


		/// <summary>
		/// The item shows this Flyout's content, title, icon, style and data context through
		/// bindings. ComputedIsMouseOver is a one-way copy of the item's IsMouseOver. All of these
		/// are cleared when the item is replaced, so an old item no longer follows this Flyout.
		/// </summary>
		private FlyoutItem CurrentFlyoutItem
		{
			get { return currentFlyoutItem; }
			set
			{
				if( currentFlyoutItem != null )
				{
					currentFlyoutItem.Flyout = null;
					currentFlyoutItem.SizeChanged -= CurrentFlyoutItemSizeChanged;
					BindingOperations.ClearBinding( currentFlyoutItem, ContentControl.ContentTemplateProperty );
					BindingOperations.ClearBinding( currentFlyoutItem, ContentControl.ContentProperty );
					BindingOperations.ClearBinding( currentFlyoutItem, FlyoutItem.TitleProperty );
					BindingOperations.ClearBinding( currentFlyoutItem, FlyoutItem.IconProperty );
					BindingOperations.ClearBinding( currentFlyoutItem, FlyoutItem.StyleProperty );
					BindingOperations.ClearBinding( currentFlyoutItem, FlyoutItem.DataContextProperty );

					BindingOperations.ClearBinding( this, ComputedIsMouseOverProperty );
				}

				currentFlyoutItem = value;

				if( currentFlyoutItem != null )
				{
					currentFlyoutItem.Flyout = this;
					currentFlyoutItem.SizeChanged += CurrentFlyoutItemSizeChanged;

					var contentTemplate = new Binding( "ContentTemplate" ) { Source = this };
					currentFlyoutItem.SetBinding( ContentControl.ContentTemplateProperty, contentTemplate );

					var content = new Binding( "Content" ) { Source = this };
					currentFlyoutItem.SetBinding( ContentControl.ContentProperty, content );

					var title = new Binding( "Title" ) { Source = this };
					currentFlyoutItem.SetBinding( FlyoutItem.TitleProperty, title );

					var icon = new Binding( "Icon" ) { Source = this };
					currentFlyoutItem.SetBinding( FlyoutItem.IconProperty, icon );

					var style = new Binding( "FlyoutItemStyle" ) { Source = this };
					currentFlyoutItem.SetBinding( FlyoutItem.StyleProperty, style );

					var dataContext = new Binding( "DataContext" ) { Source = this };
					currentFlyoutItem.SetBinding( FlyoutItem.DataContextProperty, dataContext );

					var mouseOver = new Binding( "IsMouseOver" ) { Source = currentFlyoutItem, Mode = BindingMode.OneWay };
					SetBinding( ComputedIsMouseOverProperty, mouseOver );

					currentFlyoutItem.RenderTransform = new TranslateTransform();

					// The item is told it is coming back after an unload, so it can take this into
					// account when it is recreated.
					if( isLoadedAferUnloadedAndIsOpen )
						currentFlyoutItem.IsLoadedAferUnloadedAndIsOpen = true;

					currentFlyoutItem.ApplyTemplate();
				}
			}
		}

		private FrameworkElement CurrentHostElement
		{
			get { return currentHostElement; }
			set
			{
				if( currentHostElement != null )
					currentHostElement.SizeChanged -= CurrentHostElementSizeChanged;

				currentHostElement = value;

				if( currentHostElement != null )
					currentHostElement.SizeChanged += CurrentHostElementSizeChanged;
			}
		}

		private AdornerLayer CurrentHostElementAdornerLayer
		{
			get { return currentHostElementAdornerLayer; }
			set
			{
				if( currentHostElementAdornerLayer != null )
					currentHostElementAdornerLayer.Remove( currentFlyoutAdorner );

				currentHostElementAdornerLayer = value;

				if( currentHostElementAdornerLayer != null )
					currentHostElementAdornerLayer.Add( currentFlyoutAdorner );
			}
		}

		private FrameworkElement CurrentPlacementTarget
		{
			get { return currentPlacementTarget; }
			set { currentPlacementTarget = value; }
		}

		#endregion Public Properties


		#region Public Methods

		/// <summary>
		/// Gets the IsFlyoutOpen.
		/// </summary>
		[Description( "Gets the IsFlyoutOpen." )]
		[Category( PropertyCategory )]
		public static bool GetIsFlyoutOpen( UIElement element )
		{
			return (bool)element.GetValue( IsFlyoutOpenProperty );
		}

		/// <summary>
		/// Sets the IsFlyoutOpen.
		/// </summary>
		[Description( "Sets the IsFlyoutOpen." )]
		[Category( PropertyCategory )]
		public static void SetIsFlyoutOpen( UIElement element, bool value )
		{
			if( element == null )
				return;

			element.SetValue( IsFlyoutOpenProperty, value );
		}

		#endregion Public Methods


		#region Protected Methods

		/// <summary>
		/// Close by FlyoutItem Action.
		/// </summary>
		protected internal void CloseByFlyoutItem()
		{
			// A close request from the item is ignored while this Flyout is unloaded.
			if( !isLoaded )
				return;

			Close();
		}

		/// <summary>
		/// IsOpen dependency property changed handler.
		/// </summary>
		protected static void OnIsOpenChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
		{
			( source as Flyout ).OnIsOpenChangedAction( source, e );
		}

		/// <summary>
		/// PlacementMode dependency property changed handler.
		/// </summary>
		protected static void OnPlacementModeChanged( DependencyObject source, DependencyPropertyChangedEventArgs e )
		{
			( source as Flyout ).OnPlacementModeChangedAction( source, e );
		}

		#endregion Protected Methods


		#region Private Methods

		/// <summary>
		/// IsFormLayoutElementEditingChanged dependency property changed handler.
		/// </summary>
		private static void OnIsFormLayoutElementEditingChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( d as Flyout ).UpdateAdornerOverlayBackground();
		}

		private static void UpdateIndicator( FrameworkElement indicator, PlacementAlgorithmResult placement )
		{
			double x = Math.Round( placement.IndicatorOffset.X ); //fix for pixel hell
			double y = Math.Round( placement.IndicatorOffset.Y ); //fix for pixel hell

			if( indicator != null )
				indicator.RenderTransform = new TranslateTransform { X = x, Y = y };
		}

		private void AssignPlacementModeObjects( FlyoutPlacementMode mode, ref IPlacementAlgorithm placementAlgorithm, ref FrameworkElement indicator, bool updateIndicators = true )
		{
			switch( mode )
			{
				case FlyoutPlacementMode.Bottom:
					placementAlgorithm = new BottomPlacement();
					if( updateIndicators )
						UpdateFlyoutItemIndicatorVisiblity( currentFlyoutItem, true, false, false, false );
					indicator = currentFlyoutItem.NorthIndicator;
					break;

				case FlyoutPlacementMode.Top:
					placementAlgorithm = new TopPlacement();
					if( updateIndicators )
						UpdateFlyoutItemIndicatorVisiblity( currentFlyoutItem, false, true, false, false );
					indicator = currentFlyoutItem.SouthIndicator;
					break;

				case FlyoutPlacementMode.Left:
					placementAlgorithm = new LeftPlacement();
					if( updateIndicators )
						UpdateFlyoutItemIndicatorVisiblity( currentFlyoutItem, false, false, true, false );
					indicator = currentFlyoutItem.EastIndicator;
					break;

				case FlyoutPlacementMode.Right:
					placementAlgorithm = new RightPlacement();
					if( updateIndicators )
						UpdateFlyoutItemIndicatorVisiblity( currentFlyoutItem, false, false, false, true );
					indicator = currentFlyoutItem.WestIndicator;
					break;
			}
		}

		private void CalcPlacementAndSetPlacement()
		{
			// The placement runs later at Render priority, so it runs after Show has already set
			// isOpenInternal and IsOpen. The presenter is hidden while positions are computed and
			// shown again at the end, so the item is never seen at a half-computed spot.
			Action calculatePlacement = () =>
				{
					if( currentFlyoutAdorner == null || currentFlyoutItem == null || currentPlacementTarget == null || currentHostElement == null )
						return;

					currentFlyoutAdorner.ContentPresenter.Opacity = 0;

					var pos = currentPlacementTarget.TranslatePoint( new Point( 0, 0 ), currentHostElement );

					bool found = false;

					// try the possible placements until we find one that fits on the screen
					foreach( var placementModeObj in placementModes )
					{
						IPlacementAlgorithm placementAlgorithm = null;
						FrameworkElement indicator = null;

						AssignPlacementModeObjects( placementModeObj, ref placementAlgorithm, ref indicator );

						// The item is measured against the full host size before each algorithm is
						// set up for the fit checks.
						currentFlyoutItem.Measure( new Size( currentHostElement.ActualWidth, currentHostElement.ActualHeight ) );

						// Only the four sides are mapped. For any other mode the algorithm stays
						// null and that entry is skipped.
						if( placementAlgorithm != null )
						{
							placementAlgorithm.Setup( this, currentFlyoutItem, currentPlacementTarget, currentHostElement, pos );

							if( !placementAlgorithm.IsFitsHeight() || !placementAlgorithm.IsFitsWidth() )
							{
								placementAlgorithm.Release();
								continue;
							}

							PlacementAlgorithmResult placement = placementAlgorithm.CalculatePlacement();

							if( placement == null )
							{
								placementAlgorithm.Release();
								continue;
							}

							// first = indicator, second = flyout
							UpdateIndicator( indicator, placement );
							UpdateFlyoutItemOrAdornerPlacement( placement.FlyoutItemPlacement.X, placement.FlyoutItemPlacement.Y );

							placementAlgorithm.Release();
							found = true;
							// lastSuccesPlacementMode is read by the size-change handler and by
							// the no-fit fallback. It starts as Bottom, so before any success both
							// of them use Bottom.
							lastSuccesPlacementMode = placementModeObj; // update the hint :)
							break;
						}
					}

					// just set default - place flyout item top left for more flyout visibility
					if( !found )
					{
						UpdateFlyoutItemIndicatorVisiblity( currentFlyoutItem, lastSuccesPlacementMode == FlyoutPlacementMode.Bottom,
							lastSuccesPlacementMode == FlyoutPlacementMode.Top,
							lastSuccesPlacementMode == FlyoutPlacementMode.Left,
							lastSuccesPlacementMode == FlyoutPlacementMode.Right );

						Point itemPlacement = GetFlyoutOrAdornerPlacement(); // indicators are about 0,0 - check it!

						// A position of exactly 0,0 is taken to mean the item was never placed. In
						// that case the first preferred mode is used even though it does not fit,
						// and indicator visibility is left as set above.
						if( itemPlacement.X == 0 && itemPlacement.Y == 0 )
						{
							// Use first placement mode if settings are some dirty...
							FlyoutPlacementMode firstPlacementMode = placementModes[0];

							IPlacementAlgorithm placementAlgorithm = null;
							FrameworkElement indicator = null;

							AssignPlacementModeObjects( firstPlacementMode, ref placementAlgorithm, ref indicator, false );

							if( placementAlgorithm != null )
							{
								placementAlgorithm.Setup( this, currentFlyoutItem, currentPlacementTarget, currentHostElement, pos );

								PlacementAlgorithmResult placement = placementAlgorithm.CalculatePlacement();

								// first = indicator, second = flyout
								if( placement != null )
								{
									UpdateIndicator( indicator, placement );
									UpdateFlyoutItemOrAdornerPlacement( placement.FlyoutItemPlacement.X, placement.FlyoutItemPlacement.Y );
								}

								placementAlgorithm.Release();
							}
						}
					}

					currentFlyoutAdorner.ContentPresenter.Opacity = 1;
				};

			// begin with the async method - the UI has to be rendered before we can calculate the placement...
			Dispatcher.BeginInvoke( DispatcherPriority.Render, calculatePlacement );
		}

		/// <summary>
		/// The adorner layer is cleared before the adorner is set to null, because removing it from
		/// the layer uses currentFlyoutAdorner. Swapping these two lines would leave the old
		/// adorner in the layer.
		/// </summary>
		private void CleanFlyoutObjects()
		{
			CurrentHostElement = null;
			CurrentFlyoutItem = null;
			CurrentHostElementAdornerLayer = null;
			CurrentFlyoutAdorner = null;
			CurrentPlacementTarget = null;
		}

		private void Close()
		{
			if( !isOpenInternal )
				return;

			if( closeAnimation )
				return;

			// closeAnimation stays true from here until the timer tick. A second Close in that
			// window is ignored, and Show requests are queued instead of run.
			closeAnimation = true;
			isLoadedAferUnloadedAndIsOpen = false;
			currentFlyoutItem.IsLoadedAferUnloadedAndIsOpen = false;

			currentFlyoutItem.IsOpenForAnimation = false;

			// Closed is raised when the close starts, before the 100 ms delay and before the item,
			// adorner and host are torn down.
			RaiseEvent( new RoutedEventArgs( ClosedEvent ) );

			// The item gets 100 ms after IsOpenForAnimation goes false before it is detached. The
			// timer is stopped and unhooked in its own tick, so it fires only once.
			var delayCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds( 100 ) };
			delayCloseTimer.Tick += DelayCloseTimerTick;
			delayCloseTimer.Start();
		}

		private void ClosePreviouslyOpenedContextMenuFlyouts()
		{
			for( int i = 0; i < OpenedFlyoutsAsContextMenu.Count; i++ )
			{
				var openedFlyout = OpenedFlyoutsAsContextMenu[i];
				if( openedFlyout != this )
					openedFlyout.Close();
			}
		}

		private void CreateFlyoutObjects( FrameworkElement hostElement, FrameworkElement targetElement )
		{
			CurrentHostElement = hostElement;
			// The item is created before the adorner, because the adorner setter takes
			// CurrentFlyoutItem as its content.
			CurrentFlyoutItem = new FlyoutItem();

			// A flyout attached to a form layout container gives its adorner the target's bounds,
			// measured relative to the window content.
			if( !IsAttachedOnFormLayoutContainer )
			{
				CurrentFlyoutAdorner = new FlyoutAdorner( currentHostElement );
			}
			else
			{
				var window = Window.GetWindow( this );
				CurrentFlyoutAdorner = new FlyoutAdorner( currentHostElement,
					new Rect( PlacementTarget.TranslatePoint( new Point(), window.Content as UIElement ), PlacementTarget.RenderSize ) );
			}

			// The layer is assigned after the adorner exists, because the layer setter adds
			// currentFlyoutAdorner to it. If the host has no adorner layer this stays null and
			// Show undoes everything.
			CurrentHostElementAdornerLayer = AdornerLayer.GetAdornerLayer( currentHostElement );
			CurrentPlacementTarget = targetElement;
		}

		private void CurrentFlyoutItemSizeChanged( object sender, SizeChangedEventArgs e )
		{
			// sender == currentFlyoutItem
			// if this event occurs on close -> return - every transform change is no good
			if( !isOpenInternal && !closeAnimation )
				return;

			var pos = currentPlacementTarget.TranslatePoint( new Point( 0, 0 ), currentHostElement );

			IPlacementAlgorithm placementAlgorithm = null;
			FrameworkElement indicator = null;

			// Only the last successful side is tried first. A full search over all modes runs only
			// if that side no longer fits.
			AssignPlacementModeObjects( lastSuccesPlacementMode, ref placementAlgorithm, ref indicator, false );

			if( placementAlgorithm != null )
			{
				placementAlgorithm.Setup( this, currentFlyoutItem, currentPlacementTarget, currentHostElement, pos );

				if( !placementAlgorithm.IsFitsHeight() || !placementAlgorithm.IsFitsWidth() )
				{
					CalcPlacementAndSetPlacement();
				}
				else
				{
					PlacementAlgorithmResult placement = placementAlgorithm.CalculatePlacement();

					if( placement != null )
					{
						// first = indicator, second = flyout
						UpdateIndicator( indicator, placement );
						UpdateFlyoutItemOrAdornerPlacement( placement.FlyoutItemPlacement.X, placement.FlyoutItemPlacement.Y );
					}
				}

				placementAlgorithm.Release();
			}
		}

		private void CurrentHostElementSizeChanged( object sender, SizeChangedEventArgs e )
		{
			// sender = currentHostElement
			if( !isOpenInternal && !closeAnimation )
				return;

			CalcPlacementAndSetPlacement();
		}

		private void DelayCloseTimerTick( object sender, EventArgs e )
		{
			var timer = sender as DispatcherTimer;
			timer.Stop();

			// Removing a flyout that was never added, such as a non-context-menu flyout, does
			// nothing.
			OpenedFlyoutsAsContextMenu.Remove( this );

			CleanFlyoutObjects();
			closeAnimation = false;
			// isOpenInternal must be false before IsOpen is written back, so the change handler
			// returns early instead of calling Close a second time.
			isOpenInternal = false;
			InternalDepencencyPropertyUpdate( IsOpenProperty, false );

			// Each Show request made while open or closing adds one to showCounter. Each finished
			// close uses up one and replays Show. With two queued requests, one reopens now and
			// the other waits for the next close.
			if( showCounter > 0 )
			{
				showCounter--;
				Show();
			}

			timer.Tick -= DelayCloseTimerTick; // :)
		}

		private void DimmerMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
		{
			if( !isOpenInternal )
				return;

			if( !IsCloseableByClick )
				return;

			// Clicks that started inside the item bubble up through the dimmer, so only a click
			// whose original source is the dimmer itself closes the flyout.
			if( currentFlyoutAdorner.Dimmer == e.OriginalSource )
				Close();
		}

		private void FlyoutLoaded( object sender, RoutedEventArgs e )
		{
			isLoaded = true;

			if( IsOpen )
				Show();
		}

		/// <summary>
		/// Unloading tears everything down at once, with no Closed event and no delay. If IsOpen is
		/// still true, the next Loaded reopens the flyout, and Show then does not raise Opended.
		/// </summary>
		private void FlyoutUnloaded( object sender, RoutedEventArgs e )
		{
			isLoaded = false;
			isOpenInternal = false;
			OpenedFlyoutsAsContextMenu.Remove( this );
			CleanFlyoutObjects();

			isLoadedAferUnloadedAndIsOpen = IsOpen;
		}

		private Point GetFlyoutOrAdornerPlacement()
		{
			if( !currentFlyoutAdorner.IsModal )
				return new Point( currentFlyoutAdorner.Left, currentFlyoutAdorner.Top );

			// This cast relies on RenderTransform always being a TranslateTransform, which the
			// CurrentFlyoutItem setter and UpdateFlyoutItemOrAdornerPlacement both assign.
			return new Point( ( ( (TranslateTransform)currentFlyoutItem.RenderTransform ).X ), ( ( (TranslateTransform)currentFlyoutItem.RenderTransform ).Y ) );
		}

		/// <summary>
		/// This walks visual parents up to the first Window. It returns null if the tree ends
		/// before a Window is reached.
		/// </summary>
		private Window GetWindow( FrameworkElement element )
		{
			DependencyObject parent = VisualTreeHelper.GetParent( element );

			if( parent != null )
				if( !( parent is Window ) )
					return GetWindow( parent as FrameworkElement );

			if( parent is Window )
				return parent as Window;

			return null;
		}

		/// <summary>
		/// Calling SetValue on a property with a non-two-way binding replaces that binding. This
		/// restores the same binding object afterwards so the property stays bound. A two-way
		/// binding survives SetValue, so bindingBefore equals bindingAfter and nothing is re-applied.
		/// </summary>
		private void InternalDepencencyPropertyUpdate( DependencyProperty dp, object value )
		{
			BindingBase bindingBefore = BindingOperations.GetBindingBase( this, dp );

			SetValue( dp, value );

			BindingBase bindingAfter = BindingOperations.GetBindingBase( this, dp );
			if( bindingBefore != null && bindingBefore != bindingAfter )
				BindingOperations.SetBinding( this, dp, bindingBefore );
		}

		private void OnIsOpenChangedAction( DependencyObject source, DependencyPropertyChangedEventArgs e )
		{
			if( e.NewValue == e.OldValue )
				return;

			// Changes to IsOpen made while unloaded are not acted on here. FlyoutLoaded calls Show
			// when IsOpen is already true.
			if( !isLoaded )
				return;

			bool newValue = (bool)e.NewValue;
			if( isOpenInternal == newValue )
				return;

			if( newValue )
				Show();
			else
				Close();

			// IsFlyoutOpen on the target mirrors IsOpen. A null PlacementTarget is ignored by
			// SetIsFlyoutOpen.
			SetIsFlyoutOpen( PlacementTarget, IsOpen );
		}

		private void OnPlacementModeChangedAction( DependencyObject source, DependencyPropertyChangedEventArgs e )
		{
			if( e.NewValue == e.OldValue )
				return;

			UpdatePlacementModes( PlacementMode );
		}

		/// <summary>
		/// Opening needs the flyout loaded, not in design mode, and a PlacementTarget. Without
		/// PlacementHost, the content of the target's window is used as the host. Every early exit
		/// leaves isOpenInternal false.
		/// </summary>
		private void Show()
		{
			// block if in DesignMode
			if( !isLoaded || DesignerProperties.GetIsInDesignMode( this ) )
			{
				isOpenInternal = false;
				return;
			}

			var targetElement = PlacementTarget;
			var hostElement = PlacementHost;

			if( targetElement == null )
			{
				isOpenInternal = false;
				return;
			}

			if( hostElement == null )
			{
				var window = GetWindow( targetElement );
				if( window != null && window.Content != null && window.Content is FrameworkElement )
					hostElement = window.Content as FrameworkElement;
			}

			// no host - no success
			if( hostElement == null )
			{
				isOpenInternal = false;
				return;
			}

			// A flyout that is open or still closing does not start a second set of objects. The
			// request is counted and replayed from DelayCloseTimerTick.
			if( !isOpenInternal && !closeAnimation )
				Show( hostElement, targetElement );
			else
				showCounter++;
		}

		private void Show( FrameworkElement hostElement, FrameworkElement targetElement )
		{
			// Other open context-menu flyouts only start closing here. They stay in the shared
			// list until their own delay ends, so the list is not changed during this loop.
			ClosePreviouslyOpenedContextMenuFlyouts();
			CreateFlyoutObjects( hostElement, targetElement );

			if( CurrentHostElementAdornerLayer == null )
			{
				isOpenInternal = false;
				CleanFlyoutObjects();
				return;
			}

			CalcPlacementAndSetPlacement();

			isOpenInternal = true;
			// isOpenInternal is set before IsOpen so the change handler sees isOpenInternal equal
			// to the new value and returns without calling Show again.
			InternalDepencencyPropertyUpdate( IsOpenProperty, true );
			currentFlyoutItem.IsOpenForAnimation = true;

			if( IsContextMenu )
				OpenedFlyoutsAsContextMenu.Add( this );

			// Opended is skipped when reopening after an unload, because that opening is a restore
			// rather than a new open.
			if( !isLoadedAferUnloadedAndIsOpen )
				RaiseEvent( new RoutedEventArgs( OpendedEvent ) );
		}

		private void UpdateAdornerOverlayBackground()
		{
			if( CurrentFlyoutAdorner == null )
				return;

			// This affects only the current adorner. A null brush leaves the adorner's own borders
			// brush in effect.
			CurrentFlyoutAdorner.BordersBrush = IsFormLayoutElementEditing ? Brushes.Transparent : null;
		}

		private void UpdateFlyoutItemIndicatorVisiblity( FlyoutItem item, bool north, bool south, bool east, bool west )
		{
			item.NorthIndicatorVisibility = north ? Visibility.Visible : Visibility.Collapsed;
			item.SouthIndicatorVisibility = south ? Visibility.Visible : Visibility.Collapsed;
			item.EastIndicatorVisibility = east ? Visibility.Visible : Visibility.Collapsed;
			item.WestIndicatorVisibility = west ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// With a modal adorner the item is moved inside it, because the dimmer fills the adorner.
		/// Otherwise the adorner itself is moved. GetFlyoutOrAdornerPlacement reads the position
		/// back the same way, so the two must change together.
		/// </summary>
		private void UpdateFlyoutItemOrAdornerPlacement( double x, double y )
		{
			// Math.Round uses banker's rounding: 12.5 becomes 12 and 13.5 becomes 14.
			x = Math.Round( x );
			y = Math.Round( y );

			if( currentFlyoutAdorner.IsModal )
			{
				currentFlyoutItem.RenderTransform = new TranslateTransform { X = x, Y = y };
			}
			else
			{
				currentFlyoutAdorner.Left = x;
				currentFlyoutAdorner.Top = y;
			}
		}

		/// <summary>
		/// The preferred side is tried first, then the opposite side, then the two sides of the
		/// other axis. Left and any other value fall through to the last order.
		/// </summary>
		private void UpdatePlacementModes( FlyoutPlacementMode mode )
		{
			if( PlacementMode == FlyoutPlacementMode.Bottom )
			{
				placementModes = new[] { FlyoutPlacementMode.Bottom, FlyoutPlacementMode.Top, FlyoutPlacementMode.Right, FlyoutPlacementMode.Left };
				return;
			}

			if( PlacementMode == FlyoutPlacementMode.Right )
			{
				placementModes = new[] { FlyoutPlacementMode.Right, FlyoutPlacementMode.Left, FlyoutPlacementMode.Bottom, FlyoutPlacementMode.Top };
				return;
			}

			if( PlacementMode == FlyoutPlacementMode.Top )
			{
				placementModes = new[] { FlyoutPlacementMode.Top, FlyoutPlacementMode.Bottom, FlyoutPlacementMode.Right, FlyoutPlacementMode.Left };
				return;
			}

			placementModes = new[] { FlyoutPlacementMode.Left, FlyoutPlacementMode.Right, FlyoutPlacementMode.Bottom, FlyoutPlacementMode.Top };
		}

		#endregion Private Methods
	}
}
