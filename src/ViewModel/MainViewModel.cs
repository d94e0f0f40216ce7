/*
 * Runs a photo kiosk session as one shared view model. The customer picks a menu, passes a
 * biometric selection page for passport-photo menus, and pays by cash validator, card terminal, QR
 * or barcode, with an optional discount code. Then come a timed multi-shot capture, choices of
 * pallet, theme and stickers, and printing. Navigation pushes new Page objects onto Navigations
 * and assigns CurrentPage, whose setter restarts the countdown, ends the session through
 * ClearCache when the menu page is shown, and prepares the camera page. Device callbacks queue
 * page changes on the UI dispatcher with BeginInvoke. Captured photo paths collect in Captureds,
 * and GeneratePreview and GeneratePrint combine them with the current selections through
 * ImageHandler; the per-menu photo and sticker counts appear in four places and must stay equal.
 */
using AForge.Imaging.Filters;
using EOSDigital.API;
using EOSDigital.SDK;
using Manager.ArduinoHandlers;
using Manager.CameraHandlers;
using Manager.DnpHandlers;
using Manager.HuginHandlers;
using Manager.KodakHandlers;
using Manager.RaspberryHandlers;
using Manager.ValidatorHandlers;
using Newtonsoft.Json;
using RalveRel.Base;
using RalveRel.Enums;
using RalveRel.Handlers;
using RalveRel.Models;
using RalveRel.Utilities;
using RalveRel.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Encoder = System.Drawing.Imaging.Encoder;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace RalveRel.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        #region Singleton
        /// <summary>
        /// Lazy&lt;T&gt; built with only a factory uses the thread-safe default mode, so Instance
        /// creates exactly one MainViewModel, whichever thread reads it first, and every view and
        /// handler shares that object's state.
        /// </summary>
        private static readonly Lazy<MainViewModel> _instance = new Lazy<MainViewModel>(() => new MainViewModel());
        public static MainViewModel Instance { get { return _instance.Value; } }
        #endregion Singleton

        #region Pages
        /// <summary>
        /// Back actions in this class push a new page instead of popping one, so the stack only
        /// grows during a session. It is trimmed only when a MenuPage is assigned to CurrentPage,
        /// or cleared by NextCameraPage and ReturnToMenu.
        /// </summary>
        public Stack<Page> Navigations = new Stack<Page>();
        private int MaximumFrame { get; set; } = 5;
        private int CurrentFrame { get; set; } = 0;
        private Page _currentPage;
        public Page CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                // Every page change restarts the countdown at 120. RemainTimeTick lowers it by one
                // per tick, so each new page gives the customer 120 ticks before the timeout sends
                // the kiosk back to the menu.
                RemainTime = 120;
                // Assigning a MenuPage ends the session: the countdown stops, the stack is cut
                // down to its top page, and ClearCache wipes selections and payment state. Every
                // caller here pushes the MenuPage before assigning it, so Pop returns that same
                // page; Pop on an empty stack would throw InvalidOperationException.
                if (_currentPage is MenuPage)
                {
                    IsRemainTimeEnable = false;
                    var homePage = Navigations.Pop();
                    Navigations.Clear();
                    Navigations.Push(homePage);
                    ClearCache();
                }
                else
                    IsRemainTimeEnable = true;
                // Opening the camera page gives themes, pallets and stickers a new order, empties
                // the photo list, and preselects the first pallet of the new order, so
                // GeneratePreview has a pallet colour from the start. Ordering by a fresh random
                // key per element shuffles each list.
                if (_currentPage is CameraPage)
                {
                    var random_themes = new Random();
                    Menu.Themes = Menu.Themes.OrderBy(x => random_themes.Next()).ToList();

                    var random_pallets = new Random();
                    Menu.Pallets = Menu.Pallets.OrderBy(x => random_pallets.Next()).ToList();

                    var random_stickers = new Random();
                    Menu.Stickers = Menu.Stickers.OrderBy(x => random_stickers.Next()).ToList();

                    Captureds.Clear();
                    // First throws when the menu has no pallets. The exception leaves the setter
                    // after _currentPage is already stored but before OnPropertyChanged, and the
                    // calling navigation method's catch logs it.
                    Menu.Pallets.First().IsSelected = true;
                }
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        #endregion Pages

        #region Properties
        private DeviceModel _device;
        /// <summary>
        /// Holds the device configuration that nearly every method reads: camera, light and printer
        /// types, printer margins, the configured menus and the remaining paper. The constructor
        /// does not set it, so other code must assign it before any command runs.
        /// </summary>
        public DeviceModel Device
        {
            get { return _device; }
            set { _device = value; OnPropertyChanged(nameof(Device)); }
        }
        private BarcodeModel _barcode;
        /// <summary>
        /// Holds the discount code being typed or checked. OpenDiscountPage creates an empty one
        /// for keypad input, and BarcodeKeyPressEnter replaces it with whatever
        /// DeviceHandler.CheckBarcode returns, which is null for a rejected code.
        /// </summary>
        public BarcodeModel Barcode
        {
            get { return _barcode; }
            set { _barcode = value; OnPropertyChanged(nameof(Barcode)); }
        }
        private MenuModel _carousel;
        /// <summary>
        /// Holds the menu currently shown by the menu screen's carousel. SelectMenu proceeds only
        /// when the tapped item is this same object.
        /// </summary>
        public MenuModel Carousel
        {
            get { return _carousel; }
            set { _carousel = value; OnPropertyChanged(nameof(Carousel)); }
        }
        private MenuModel _menu;
        /// <summary>
        /// Holds the device menu chosen for this session. The IsSelected flags in its Pallets,
        /// Themes and Stickers lists are the styling state that the previews read. ClearCache sets
        /// it back to null, and while it is null most methods here throw and log.
        /// </summary>
        public MenuModel Menu
        {
            get { return _menu; }
            set { _menu = value; OnPropertyChanged(nameof(Menu)); }
        }
        private PaperModel _paper;
        /// <summary>
        /// Paper.Price is the amount every payment path charges against: Remain starts from it and
        /// the terminal is asked for Price minus Discount.
        /// </summary>
        public PaperModel Paper
        {
            get { return _paper; }
            set { _paper = value; OnPropertyChanged(nameof(Paper)); }
        }
        private PaymentModel _payment;
        /// <summary>
        /// Payment.Type picks the payment page and device. It is reset to null whenever a payment
        /// is abandoned, so the customer must choose a method again.
        /// </summary>
        public PaymentModel Payment
        {
            get { return _payment; }
            set { _payment = value; OnPropertyChanged(nameof(Payment)); }
        }
        private CountryModel _source;
        public CountryModel Source
        {
            get { return _source; }
            set { _source = value; OnPropertyChanged(nameof(Source)); }
        }
        private CountryModel _destination;
        public CountryModel Destination
        {
            get { return _destination; }
            set
            {
                _destination = value;
                // Once source, destination and document are all set, BioPng is chosen from
                // Destination.DecupeCode. BIO and CA share one image, SCH28 and SCH share a
                // second, and NIST and IR share a third; any other code leaves BioPng at its
                // earlier value. Showing the continue button also shows BioMouseCursor3 through
                // BioContinueVisiable's setter.
                if (Source != null && Destination != null && Document != null)
                {
                    switch (Destination.DecupeCode)
                    {
                        case "BIO": BioPng = "/Resources/Images/General/bio-tr.png"; break;
                        case "SCH28":
                        case "SCH": BioPng = "/Resources/Images/General/bio-sch.png"; break;
                        case "NIST":
                        case "IR": BioPng = "/Resources/Images/General/bio-nist.png"; break;
                        case "CA": BioPng = "/Resources/Images/General/bio-tr.png"; break;
                    }
                    BioContinueVisiable = Visibility.Visible;
                }

                // With a source and a destination chosen but no document yet, the guide moves from
                // the first cursor to the second.
                if (Source != null && Destination != null && Document == null)
                {
                    BioMouseCursor1 = Visibility.Hidden;
                    BioMouseCursor2 = Visibility.Visible;
                }

                OnPropertyChanged(nameof(Destination));
            }
        }
        private DocumentModel _document;
        public DocumentModel Document
        {
            get { return _document; }
            set
            {
                _document = value;
                // Uses the same DecupeCode mapping as the Destination setter. This setter also
                // hides the first two guide cursors once all three values are present.
                if (Source != null && Destination != null && Document != null)
                {
                    switch (Destination.DecupeCode)
                    {
                        case "BIO": BioPng = "/Resources/Images/General/bio-tr.png"; break;
                        case "SCH28":
                        case "SCH": BioPng = "/Resources/Images/General/bio-sch.png"; break;
                        case "NIST":
                        case "IR": BioPng = "/Resources/Images/General/bio-nist.png"; break;
                        case "CA": BioPng = "/Resources/Images/General/bio-tr.png"; break;
                    }

                    BioMouseCursor1 = Visibility.Hidden;
                    BioMouseCursor2 = Visibility.Hidden;

                    BioContinueVisiable = Visibility.Visible;
                }

                // This branch runs when Document is set while a source exists but no destination,
                // as when NextMenuPage clears Destination and then Document. The guide then goes
                // back to the first cursor.
                if (Source != null && Destination == null && Document == null)
                {
                    BioMouseCursor1 = Visibility.Visible;
                    BioMouseCursor2 = Visibility.Hidden;
                }

                OnPropertyChanged(nameof(Document));
            }
        }
        private string _paparaPaymentId;
        public string PaparaPaymentId
        {
            get { return _paparaPaymentId; }
            set { _paparaPaymentId = value; OnPropertyChanged(nameof(PaparaPaymentId)); }
        }
        private string _bioSchema = string.Empty;
        public string BioSchema
        {
            get { return _bioSchema; }
            set { _bioSchema = value; OnPropertyChanged(nameof(BioSchema)); }
        }
        /// <summary>
        /// #F580C8 marks the active tab of the pallet, theme and sticker selector, and #252627
        /// marks the inactive ones. ShowPallete, ShowTheme, ShowSticker and ClearCache swap the
        /// three values together.
        /// </summary>
        private string _palleteUnderlineColor = "#F580C8";
        public string PalleteUnderlineColor
        {
            get { return _palleteUnderlineColor; }
            set { _palleteUnderlineColor = value; OnPropertyChanged(nameof(PalleteUnderlineColor)); }
        }
        private string _themeUnderlineColor = "#252627";
        public string ThemeUnderlineColor
        {
            get { return _themeUnderlineColor; }
            set { _themeUnderlineColor = value; OnPropertyChanged(nameof(ThemeUnderlineColor)); }
        }
        private string _stickerUnderlineColor = "#252627";
        public string StickerUnderlineColor
        {
            get { return _stickerUnderlineColor; }
            set { _stickerUnderlineColor = value; OnPropertyChanged(nameof(StickerUnderlineColor)); }
        }
        private string _liveViewInfoText = "Fotoğraf çek";
        public string LiveViewInfoText
        {
            get { return _liveViewInfoText; }
            set { _liveViewInfoText = value; OnPropertyChanged(nameof(LiveViewInfoText)); }
        }
        private string _bioPng = string.Empty;
        public string BioPng
        {
            get { return _bioPng; }
            set { _bioPng = value; OnPropertyChanged(nameof(BioPng)); }
        }
        private string _fps = string.Empty;
        public string Fps
        {
            get { return _fps; }
            set { _fps = value; OnPropertyChanged(nameof(Fps)); }
        }
        /// <summary>
        /// The active tab gets a top margin of -10, which lifts it 10 units above the other two
        /// tabs; those keep zero margins. The Thickness arguments are left, top, right, bottom.
        /// </summary>
        private Thickness _palleteThickness = new Thickness(0, -10, 0, 0);
        public Thickness PalleteThickness
        {
            get { return _palleteThickness; }
            set { _palleteThickness = value; OnPropertyChanged(nameof(PalleteThickness)); }
        }
        private Thickness _themeThickness = new Thickness(0, 0, 0, 0);
        public Thickness ThemeThickness
        {
            get { return _themeThickness; }
            set { _themeThickness = value; OnPropertyChanged(nameof(ThemeThickness)); }
        }
        private Thickness _stickerThickness = new Thickness(0, 0, 0, 0);
        public Thickness StickerThickness
        {
            get { return _stickerThickness; }
            set { _stickerThickness = value; OnPropertyChanged(nameof(StickerThickness)); }
        }
        /// <summary>
        /// Stays false until the terminal reports that end of day is complete. Connected reads it
        /// to choose between running end of day and requesting a payment, and nothing in this class
        /// sets it back to false, not even ClearCache.
        /// </summary>
        private bool _posEndOfDay = false;
        public bool PosEndOfDay
        {
            get { return _posEndOfDay; }
            set { _posEndOfDay = value; OnPropertyChanged(nameof(PosEndOfDay)); }
        }
        private bool _captureButtonEnable = true;
        public bool CaptureButtonEnable
        {
            get { return _captureButtonEnable; }
            set { _captureButtonEnable = value; OnPropertyChanged(nameof(CaptureButtonEnable)); }
        }
        /// <summary>
        /// This flag gates RemainTimeTick and drives RemainTimeVisiable, so pausing the countdown
        /// also hides it. Every modal popup below clears the flag before ShowDialog and sets it
        /// again after the dialog closes.
        /// </summary>
        private bool _isRemainTimeEnable = true;
        public bool IsRemainTimeEnable
        {
            get { return _isRemainTimeEnable; }
            set
            {
                _isRemainTimeEnable = value;
                if (_isRemainTimeEnable)
                    RemainTimeVisiable = Visibility.Visible;
                else
                    RemainTimeVisiable = Visibility.Hidden;
                OnPropertyChanged(nameof(IsRemainTimeEnable));
            }
        }
        /// <summary>
        /// Paid, Remain and Discount describe the current payment, with Remain = Paper.Price - Paid
        /// - Discount (clamped at zero in OnStacked). They are reset whenever a payment page is
        /// entered or abandoned.
        /// </summary>
        private double _paid = 0;
        public double Paid
        {
            get { return _paid; }
            set { _paid = value; OnPropertyChanged(nameof(Paid)); }
        }
        private double _remain = 0;
        public double Remain
        {
            get { return _remain; }
            set { _remain = value; OnPropertyChanged(nameof(Remain)); }
        }
        private double _discount = 0;
        public double Discount
        {
            get { return _discount; }
            set { _discount = value; OnPropertyChanged(nameof(Discount)); }
        }
        /// <summary>
        /// Set to 10 while any modal popup is open and back to 0 when it closes, so the page behind
        /// the popup is blurred.
        /// </summary>
        private int _blurRadius = 0;
        public int BlurRadius
        {
            get { return _blurRadius; }
            set { _blurRadius = value; OnPropertyChanged(nameof(BlurRadius)); }
        }
        /// <summary>
        /// Holds the per-shot countdown shown during capture. TakePicture's background loop sets it
        /// to 3 and lowers it once per second until it reaches 0.
        /// </summary>
        public int _remainCaptureTime = 0;
        public int RemainCaptureTime
        {
            get { return _remainCaptureTime; }
            set { _remainCaptureTime = value; OnPropertyChanged(nameof(RemainCaptureTime)); }
        }
        public int _remainTime = 120;
        public int RemainTime
        {
            get { return _remainTime; }
            set { _remainTime = value; OnPropertyChanged(nameof(RemainTime)); }
        }
        /// <summary>
        /// Each frame handler builds a new frozen WriteableBitmap and replaces this value instead
        /// of writing into one shared bitmap, so every frame raises a property change. StopLiveView
        /// and ClearCache set it to null.
        /// </summary>
        private WriteableBitmap _liveView;
        public WriteableBitmap LiveView
        {
            get { return _liveView; }
            set
            {
                _liveView = value;
                OnPropertyChanged(nameof(LiveView));
            }
        }
        /// <summary>
        /// GeneratePreview replaces this after each selection change and when enough photos have
        /// arrived. It becomes null when the layout call reports failure.
        /// </summary>
        private BitmapImage _preview;
        public BitmapImage Preview
        {
            get { return _preview; }
            set
            {
                _preview = value;
                OnPropertyChanged(nameof(Preview));
            }
        }
        /// <summary>
        /// Set only by GeneratePrint from the QR image in the layout response, and cleared by
        /// ClearCache.
        /// </summary>
        private BitmapImage _printQR;
        public BitmapImage PrintQR
        {
            get { return _printQR; }
            set
            {
                _printQR = value;
                OnPropertyChanged(nameof(PrintQR));
            }
        }
        /// <summary>
        /// Holds a GDI+ copy of the last rendered preview. GeneratePreview disposes the previous
        /// copy before storing a new one.
        /// </summary>
        private System.Drawing.Bitmap _previewPrintImage;
        public System.Drawing.Bitmap PreviewPrintImage
        {
            get { return _previewPrintImage; }
            set
            {
                _previewPrintImage = value;
                OnPropertyChanged(nameof(PreviewPrintImage));
            }
        }
        private string _previewPrintImagePath;
        public string PreviewPrintImagePath
        {
            get { return _previewPrintImagePath; }
            set
            {
                _previewPrintImagePath = value;
                OnPropertyChanged(nameof(PreviewPrintImagePath));
            }
        }
        /// <summary>
        /// Holds the full-size print layout. GeneratePrint sets it to null first and fills it only
        /// on success, and Print treats null as a signal to print nothing.
        /// </summary>
        private System.Drawing.Bitmap _orginalPrintImage;
        public System.Drawing.Bitmap OrginalPrintImage
        {
            get { return _orginalPrintImage; }
            set
            {
                _orginalPrintImage = value;
                OnPropertyChanged(nameof(OrginalPrintImage));
            }
        }
        private string _orginalPrintImagePath;
        public string OrginalPrintImagePath
        {
            get { return _orginalPrintImagePath; }
            set
            {
                _orginalPrintImagePath = value;
                OnPropertyChanged(nameof(OrginalPrintImagePath));
            }
        }
        /// <summary>
        /// Names the file actually sent to the printer: the layout drawn on a white canvas enlarged
        /// by the printer margins, and rotated for KODAK printers.
        /// </summary>
        private string _shiftedPrintImagePath;
        public string ShiftedPrintImagePath
        {
            get { return _shiftedPrintImagePath; }
            set
            {
                _shiftedPrintImagePath = value;
                OnPropertyChanged(nameof(ShiftedPrintImagePath));
            }
        }
        /// <summary>
        /// Holds the paths of this capture run's photos, newest first, because both photo handlers
        /// insert at index 0. It is emptied when the camera page opens and when a capture run
        /// starts, and its count decides when enough photos have arrived.
        /// </summary>
        public ObservableCollection<string> Captureds = new ObservableCollection<string>();
        private DateTime _lastClick = DateTime.Now;
        public DateTime LastClick
        {
            get { return _lastClick; }
            set { _lastClick = value; OnPropertyChanged(nameof(LastClick)); }
        }

        private Visibility _helloVisiable = Visibility.Hidden;
        public Visibility HelloVisiable
        {
            get { return _helloVisiable; }
            set { _helloVisiable = value; OnPropertyChanged(nameof(HelloVisiable)); }
        }
        private Visibility _discountVisiable = Visibility.Hidden;
        public Visibility DiscountVisiable
        {
            get { return _discountVisiable; }
            set { _discountVisiable = value; OnPropertyChanged(nameof(DiscountVisiable)); }
        }
        /// <summary>
        /// Set to Visible by OpenLanguagePopup and back to Hidden by SelectLanguage; the countdown
        /// keeps running while the panel is open.
        /// </summary>
        private Visibility _languageVisiable = Visibility.Hidden;
        public Visibility LanguageVisiable
        {
            get { return _languageVisiable; }
            set { _languageVisiable = value; OnPropertyChanged(nameof(LanguageVisiable)); }
        }
        /// <summary>
        /// After any Show method runs, exactly one of the three selector panels is Visible and the
        /// other two are Collapsed; Hidden appears only in these initial values.
        /// </summary>
        private Visibility _palleteVisiable = Visibility.Visible;
        public Visibility PalleteVisiable
        {
            get { return _palleteVisiable; }
            set { _palleteVisiable = value; OnPropertyChanged(nameof(PalleteVisiable)); }
        }
        private Visibility _themeVisiable = Visibility.Hidden;
        public Visibility ThemeVisiable
        {
            get { return _themeVisiable; }
            set { _themeVisiable = value; OnPropertyChanged(nameof(ThemeVisiable)); }
        }
        private Visibility _stickerVisiable = Visibility.Hidden;
        public Visibility StickerVisiable
        {
            get { return _stickerVisiable; }
            set { _stickerVisiable = value; OnPropertyChanged(nameof(StickerVisiable)); }
        }
        private Visibility _bioContinueVisiable = Visibility.Hidden;
        public Visibility BioContinueVisiable
        {
            get { return _bioContinueVisiable; }
            set
            {
                _bioContinueVisiable = value;
                // Keeps the third guide cursor in step with the continue button, so the
                // Destination and Document setters never have to set it themselves.
                if (_bioContinueVisiable == Visibility.Visible)
                    BioMouseCursor3 = Visibility.Visible;
                else
                    BioMouseCursor3 = Visibility.Hidden;
                OnPropertyChanged(nameof(BioContinueVisiable));
            }
        }
        /// <summary>
        /// BioMouseCursor1 and BioMouseCursor2 guide the customer through the biometric page; the
        /// Destination and Document setters, NextMenuPage and ClearCache decide which of them is
        /// visible.
        /// </summary>
        private Visibility _bioMouseCursor1 = Visibility.Visible;
        public Visibility BioMouseCursor1
        {
            get { return _bioMouseCursor1; }
            set { _bioMouseCursor1 = value; OnPropertyChanged(nameof(BioMouseCursor1)); }
        }
        private Visibility _bioMouseCursor2 = Visibility.Hidden;
        public Visibility BioMouseCursor2
        {
            get { return _bioMouseCursor2; }
            set { _bioMouseCursor2 = value; OnPropertyChanged(nameof(BioMouseCursor2)); }
        }
        private Visibility _bioMouseCursor3 = Visibility.Hidden;
        public Visibility BioMouseCursor3
        {
            get { return _bioMouseCursor3; }
            set { _bioMouseCursor3 = value; OnPropertyChanged(nameof(BioMouseCursor3)); }
        }
        private Visibility _liveViewVisiable = Visibility.Visible;
        public Visibility LiveViewVisiable
        {
            get { return _liveViewVisiable; }
            set { _liveViewVisiable = value; OnPropertyChanged(nameof(LiveViewVisiable)); }
        }
        /// <summary>
        /// During capture, CaptureTimeVisiable (the countdown) and BoomVisiable (the flash overlay)
        /// take turns; the overlay is shown for one second around each shot.
        /// </summary>
        private Visibility _captureTimeVisiable = Visibility.Hidden;
        public Visibility CaptureTimeVisiable
        {
            get { return _captureTimeVisiable; }
            set { _captureTimeVisiable = value; OnPropertyChanged(nameof(CaptureTimeVisiable)); }
        }
        /// <summary>
        /// Hidden while a capture run is in progress; both photo handlers show it once the menu's
        /// required number of photos exists.
        /// </summary>
        private Visibility _printVisiable = Visibility.Hidden;
        public Visibility PrintVisiable
        {
            get { return _printVisiable; }
            set { _printVisiable = value; OnPropertyChanged(nameof(PrintVisiable)); }
        }
        private Visibility _remainTimeVisiable = Visibility.Hidden;
        public Visibility RemainTimeVisiable
        {
            get { return _remainTimeVisiable; }
            set { _remainTimeVisiable = value; OnPropertyChanged(nameof(RemainTimeVisiable)); }
        }
        private Visibility _boomVisiable = Visibility.Hidden;
        public Visibility BoomVisiable
        {
            get { return _boomVisiable; }
            set { _boomVisiable = value; OnPropertyChanged(nameof(BoomVisiable)); }
        }
        #endregion Properties

        #region Commands
        /// <summary>
        /// Each command wraps a private method through RelayCommand. The Select* commands cast
        /// their parameter with as, so a parameter of any other type arrives as null and the method
        /// does nothing or logs.
        /// </summary>
        public ICommand NextMenuPageCommand { get; set; }
        public ICommand PreviousMenuPageCommand { get; set; }
        public ICommand NextBiometricPageCommand { get; set; }
        public ICommand PreviousBiometricPageCommand { get; set; }
        public ICommand NextDiscountPageCommand { get; set; }
        public ICommand PreviousDiscountPageCommand { get; set; }
        public ICommand NextPaymentPageCommand { get; set; }
        public ICommand PreviousPaymentPageCommand { get; set; }
        public ICommand NextCashPageCommand { get; set; }
        public ICommand PreviousCashPageCommand { get; set; }
        public ICommand NextPosPageCommand { get; set; }
        public ICommand PreviousPosPageCommand { get; set; }
        public ICommand NextQRPageCommand { get; set; }
        public ICommand PreviousQRPageCommand { get; set; }
        public ICommand NextBarcodePageCommand { get; set; }
        public ICommand PreviousBarcodePageCommand { get; set; }
        public ICommand NextCameraPageCommand { get; set; }
        public ICommand PreviousCameraPageCommand { get; set; }
        public ICommand SelectLanguageCommand { get; set; }
        public ICommand SelectMenuCommand { get; set; }
        public ICommand SelectPaperCommand { get; set; }
        public ICommand SelectPaymentCommand { get; set; }
        public ICommand OpenLanguagePopupCommand { get; set; }
        public ICommand OpenSourcePopupCommand { get; set; }
        public ICommand OpenDestinationPopupCommand { get; set; }
        public ICommand OpenDocumentPopupCommand { get; set; }
        public ICommand OpenDiscountPageCommand { get; set; }
        public ICommand BarcodeKeyPressCommand { get; set; }
        public ICommand BarcodeKeyPressDeleteCommand { get; set; }
        public ICommand BarcodeKeyPressEnterCommand { get; set; }
        public ICommand ShowPalleteCommand { get; set; }
        public ICommand ShowThemeCommand { get; set; }
        public ICommand ShowStickerCommand { get; set; }
        public ICommand SelectPalleteCommand { get; set; }
        public ICommand SelectThemeCommand { get; set; }
        public ICommand SelectStickerCommand { get; set; }
        public ICommand TakePictureCommand { get; set; }
        public ICommand PrintCommand { get; set; }
        #endregion Commands

        #region Constructor
        /// <summary>
        /// The constructor only wires commands. Device, Menu and the other models start out null
        /// and must be assigned elsewhere before any command runs.
        /// </summary>
        public MainViewModel()
        {
            NextMenuPageCommand = new RelayCommand(param => NextMenuPage());
            NextBiometricPageCommand = new RelayCommand(param => NextBiometricPage());
            PreviousBiometricPageCommand = new RelayCommand(param => PreviousBiometricPage());
            NextDiscountPageCommand = new RelayCommand(param => NextDiscountPage());
            PreviousDiscountPageCommand = new RelayCommand(param => PreviousDiscountPage());
            NextPaymentPageCommand = new RelayCommand(param => NextPaymentPage());
            PreviousPaymentPageCommand = new RelayCommand(param => PreviousPaymentPage());
            NextCashPageCommand = new RelayCommand(param => NextCashPage());
            PreviousCashPageCommand = new RelayCommand(param => PreviousCashPage());
            NextPosPageCommand = new RelayCommand(param => NextPosPage());
            PreviousPosPageCommand = new RelayCommand(param => PreviousPosPage());
            NextQRPageCommand = new RelayCommand(param => NextQRPage());
            PreviousQRPageCommand = new RelayCommand(param => PreviousQRPage());
            NextBarcodePageCommand = new RelayCommand(param => NextBarcodePage());
            PreviousBarcodePageCommand = new RelayCommand(param => PreviousBarcodePage());
            NextCameraPageCommand = new RelayCommand(param => NextCameraPage());
            SelectMenuCommand = new RelayCommand(param => SelectMenu(param as MenuModel));
            SelectPaperCommand = new RelayCommand(param => SelectPaper(param as PaperModel));
            SelectPaymentCommand = new RelayCommand(param => SelectPayment(param as PaymentModel));
            SelectLanguageCommand = new RelayCommand(param => SelectLanguage(param as LanguageModel));
            OpenDiscountPageCommand = new RelayCommand(param => OpenDiscountPage());
            OpenLanguagePopupCommand = new RelayCommand(param => OpenLanguagePopup());
            OpenSourcePopupCommand = new RelayCommand(param => OpenSourcePopup());
            OpenDestinationPopupCommand = new RelayCommand(param => OpenDestinationPopup());
            OpenDocumentPopupCommand = new RelayCommand(param => OpenDocumentPopup());
            BarcodeKeyPressCommand = new RelayCommand(param => BarcodeKeyPress(param));
            BarcodeKeyPressDeleteCommand = new RelayCommand(param => BarcodeKeyPressDelete());
            BarcodeKeyPressEnterCommand = new RelayCommand(param => BarcodeKeyPressEnter());
            ShowPalleteCommand = new RelayCommand(param => ShowPallete());
            ShowThemeCommand = new RelayCommand(param => ShowTheme());
            ShowStickerCommand = new RelayCommand(param => ShowSticker());
            SelectPalleteCommand = new RelayCommand(param => SelectPallete(param as PalleteModel));
            SelectThemeCommand = new RelayCommand(param => SelectTheme(param as ThemeModel));
            SelectStickerCommand = new RelayCommand(param => SelectSticker(param as StickerModel));
            TakePictureCommand = new RelayCommand(param => TakePicture());
            PrintCommand = new RelayCommand(param => Print());
        }
        #endregion Constructor

        #region Methods
        #region Pages
        /// <summary>
        /// Continues from the menu to payment. Passport-photo menus first reset the destination,
        /// document and guide cursors and show the biometric page, whose continue leads to payment.
        /// </summary>
        [LogAspect]
        private void NextMenuPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                {
                    // Clearing Destination and then Document runs their setters. With a source
                    // left over, the Document setter shows the first cursor; the next lines then
                    // set the continue button and both cursors explicitly either way.
                    Destination = null;
                    Document = null;
                    BioContinueVisiable = Visibility.Hidden;
                    BioMouseCursor1 = Visibility.Visible;
                    BioMouseCursor2 = Visibility.Hidden;
                    Navigations.Push(new BiometricPage());
                }
                else
                    Navigations.Push(new PaymentPage());
                // CurrentPage is always taken from the stack top, so the stack and the displayed
                // page refer to the same object; the assignment also restarts the countdown.
                CurrentPage = Navigations.Peek();
            }
            catch (Exception e)
            {
                // Navigation errors are only logged; the kiosk stays on whichever page was last
                // assigned.
                LogHandler.Log("An error occurred in NextMenuPage: " + e.Message);
            }
        }
        /// <summary>
        /// Continuing from the biometric page goes straight to payment; Destination and Document
        /// stay set on the view model for later use.
        /// </summary>
        [LogAspect]
        private void NextBiometricPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                Navigations.Push(new PaymentPage());
                CurrentPage = Navigations.Peek();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in NextBiometricPage: " + e.Message);
            }
        }
        /// <summary>
        /// Pushing a MenuPage makes the CurrentPage setter trim the stack and run ClearCache, so
        /// going back from the biometric page ends the whole session.
        /// </summary>
        [LogAspect]
        private void PreviousBiometricPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                Navigations.Push(new MenuPage());
                CurrentPage = Navigations.Peek();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in PreviousBiometricPage: " + e.Message);
            }
        }
        /// <summary>
        /// BarcodeKeyPressEnter calls this when the discount leaves nothing to pay. The code is
        /// marked used whenever Barcode is set, without the IsActive check the other Next methods
        /// make. Then the camera page is shown, which shuffles the lists and preselects a pallet;
        /// only after that is the empty preview drawn and the camera session opened.
        /// GeneratePreview has to follow the CurrentPage assignment so that it sees the preselected
        /// pallet.
        /// </summary>
        [LogAspect]
        private void NextDiscountPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                if (Barcode != null)
                    DeviceHandler.UseBarcode(Barcode.Id);
                Navigations.Push(new CameraPage());
                CurrentPage = Navigations.Peek();
                GeneratePreview();
                OpenSession();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in NextDiscountPage: " + e.Message);
            }
        }
        /// <summary>
        /// Returns to the page of the chosen payment type and restarts that type's device, which
        /// OpenDiscountPage stopped. Paid and Discount are kept, so money already inserted still
        /// counts toward the price. A code whose IsActive is 0 is dropped, so Barcode holds only
        /// active codes when payment continues. A null Payment throws here, and the catch logs it.
        /// </summary>
        [LogAspect]
        private void PreviousDiscountPage()
        {
            try
            {
                if (Barcode != null && Barcode.IsActive == 0)
                    Barcode = null;
                // FLASK and IRAQ start no device and only show the barcode page. Any other type
                // pushes nothing, so the line after the switch just reassigns the current page.
                switch (Payment.Type)
                {
                    case PAYMENT_TYPES.CASH:
                        Navigations.Push(new CashPage());
                        StartValidator();
                        break;
                    case PAYMENT_TYPES.POS:
                        Navigations.Push(new PosPage());
                        StartPos();
                        break;
                    case PAYMENT_TYPES.QR:
                        Navigations.Push(new QRPage());
                        StartQR();
                        break;
                    case PAYMENT_TYPES.FLASK:
                    case PAYMENT_TYPES.IRAQ:
                        Navigations.Push(new BarcodePage());
                        break;
                }
                CurrentPage = Navigations.Peek();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in PreviousDiscountPage: " + e.Message);
            }
        }
        /// <summary>
        /// Starts a fresh payment attempt: Paid and Discount go back to 0 and Remain to the full
        /// price, then the page for Payment.Type is pushed and its device started. StartValidator
        /// pushes a PaymentPage itself when it fails, and the assignment at the end then shows that
        /// page instead of the cash page.
        /// </summary>
        [LogAspect]
        private void NextPaymentPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // Resetting here means re-entering payment after a cancel starts from zero even
                // when a discount was applied earlier.
                Paid = 0;
                Discount = 0;
                Remain = Paper.Price;
                switch (Payment.Type)
                {
                    case PAYMENT_TYPES.CASH:
                        Navigations.Push(new CashPage());
                        StartValidator();
                        break;
                    case PAYMENT_TYPES.POS:
                        Navigations.Push(new PosPage());
                        StartPos();
                        break;
                    case PAYMENT_TYPES.QR:
                        Navigations.Push(new QRPage());
                        StartQR();
                        break;
                    case PAYMENT_TYPES.FLASK:
                    case PAYMENT_TYPES.IRAQ:
                        Player.Play(SOUND_TYPE.BARCODE);
                        Navigations.Push(new BarcodePage());
                        break;
                }
                CurrentPage = Navigations.Peek();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in NextPaymentPage: " + e.Message);
            }
        }
        /// <summary>
        /// Like going back from the biometric page, this pushes a MenuPage and so ends the session
        /// through ClearCache.
        /// </summary>
        [LogAspect]
        private void PreviousPaymentPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                Navigations.Push(new MenuPage());
                CurrentPage = Navigations.Peek();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in PreviousPaymentPage: " + e.Message);
            }
        }
        /// <summary>
        /// OnStacked queues this on the dispatcher once Paid plus Discount reaches the price. An
        /// active code is marked used and the validator disconnected, then the camera page opens,
        /// the preview is drawn and the camera session opened, in the same order as in
        /// NextDiscountPage.
        /// </summary>
        [LogAspect]
        private void NextCashPage()
        {
            try
            {
                if (Barcode != null && Barcode.IsActive == 1)
                    DeviceHandler.UseBarcode(Barcode.Id);
                StopValidator();
                Navigations.Push(new CameraPage());
                CurrentPage = Navigations.Peek();
                GeneratePreview();
                OpenSession();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in NextCashPage: " + e.Message);
            }
        }
        /// <summary>
        /// Asks for confirmation with CancelPaymentPopup. ShowDialog returns bool?, and only an
        /// explicit true cancels: the validator is disconnected, the payment state is reset and
        /// payment selection is shown. Any other result keeps the cash page, Paid and the countdown
        /// as they were.
        /// </summary>
        [LogAspect]
        private void PreviousCashPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                IsRemainTimeEnable = false;
                BlurRadius = 10;
                var popup = new CancelPaymentPopup();
                var result = popup.ShowDialog();
                if (result == true)
                {
                    StopValidator();
                    Payment = null;
                    Paid = 0;
                    Remain = Paper.Price;
                    Discount = 0;
                    Barcode = null;
                    Navigations.Push(new PaymentPage());
                    CurrentPage = Navigations.Peek();
                }
                IsRemainTimeEnable = true;
                BlurRadius = 0;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in PreviousCashPage: " + e.Message);
            }
        }
        /// <summary>
        /// Runs on the dispatcher after PaymentHandler has already stopped the terminal and closed
        /// the accept popup, so only barcode use and the move to the camera page are left to do
        /// here.
        /// </summary>
        [LogAspect]
        private void NextPosPage()
        {
            try
            {
                if (Barcode != null && Barcode.IsActive == 1)
                    DeviceHandler.UseBarcode(Barcode.Id);
                Navigations.Push(new CameraPage());
                CurrentPage = Navigations.Peek();
                GeneratePreview();
                OpenSession();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in NextPosPage: " + e.Message);
            }
        }
        /// <summary>
        /// Uses the same confirmation as the cash page. StopPos inside the confirmed branch blocks
        /// for about three seconds before the navigation happens.
        /// </summary>
        [LogAspect]
        private void PreviousPosPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                IsRemainTimeEnable = false;
                BlurRadius = 10;
                var popup = new CancelPaymentPopup();
                var result = popup.ShowDialog();
                if (result == true)
                {
                    StopPos();
                    Payment = null;
                    Paid = 0;
                    Remain = Paper.Price;
                    Discount = 0;
                    Barcode = null;
                    Navigations.Push(new PaymentPage());
                    CurrentPage = Navigations.Peek();
                }
                IsRemainTimeEnable = true;
                BlurRadius = 0;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in PreviousPosPage: " + e.Message);
            }
        }
        /// <summary>
        /// Follows the same sequence as NextCashPage, with StopQR in place of the validator
        /// disconnect.
        /// </summary>
        [LogAspect]
        private void NextQRPage()
        {
            try
            {
                if (Barcode != null && Barcode.IsActive == 1)
                    DeviceHandler.UseBarcode(Barcode.Id);
                StopQR();
                Navigations.Push(new CameraPage());
                CurrentPage = Navigations.Peek();
                GeneratePreview();
                OpenSession();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in NextQRPage: " + e.Message);
            }
        }
        /// <summary>
        /// Uses the same confirmation as the cash and card pages, and also logs the page shown
        /// after a confirmed cancel.
        /// </summary>
        [LogAspect]
        private void PreviousQRPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                IsRemainTimeEnable = false;
                BlurRadius = 10;
                var popup = new CancelPaymentPopup();
                var result = popup.ShowDialog();
                if (result == true)
                {
                    StopQR();
                    Payment = null;
                    Paid = 0;
                    Remain = Paper.Price;
                    Discount = 0;
                    Barcode = null;
                    Navigations.Push(new PaymentPage());
                    CurrentPage = Navigations.Peek();
                    LogHandler.Log("CurrentPage set to: " + CurrentPage.GetType().Name);
                }
                IsRemainTimeEnable = true;
                BlurRadius = 0;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in PreviousQRPage: " + e.Message);
            }
        }
        /// <summary>
        /// The barcode payment types start no device, so this only marks an active code used and
        /// moves to the camera page.
        /// </summary>
        [LogAspect]
        private void NextBarcodePage()
        {
            try
            {
                if (Barcode != null && Barcode.IsActive == 1)
                    DeviceHandler.UseBarcode(Barcode.Id);
                Navigations.Push(new CameraPage());
                CurrentPage = Navigations.Peek();
                GeneratePreview();
                OpenSession();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in NextBarcodePage: " + e.Message);
            }
        }
        /// <summary>
        /// Leaves without a confirmation popup, unlike the cash, card and QR pages, because these
        /// payment types run no money device. The payment state is reset and payment selection
        /// shown.
        /// </summary>
        [LogAspect]
        private void PreviousBarcodePage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                Payment = null;
                Paid = 0;
                Remain = Paper.Price;
                Discount = 0;
                Barcode = null;
                Navigations.Push(new PaymentPage());
                CurrentPage = Navigations.Peek();
                LogHandler.Log("CurrentPage set to: " + CurrentPage.GetType().Name);
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in PreviousBarcodePage: " + e.Message);
            }
        }
        /// <summary>
        /// Ends the session after a successful print. The stack is cleared and a MenuPage pushed,
        /// so the setter's Pop, Clear and Push leave exactly that page, and ClearCache runs.
        /// </summary>
        [LogAspect]
        private void NextCameraPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                Navigations.Clear();
                Navigations.Push(new MenuPage());
                CurrentPage = Navigations.Peek();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in NextCameraPage: " + e.Message);
            }
        }
        /// <summary>
        /// Acts only when the tapped item is the one currently held in Carousel; tapping any other
        /// item does nothing. Menu is looked up by type in Device.Menus, so later selections change
        /// the device's own menu objects. If no device menu has that type, Menu becomes null,
        /// Menu.Name throws and the error is logged. The first paper becomes the default, and the
        /// discount button follows Menu.Discount.
        /// </summary>
        [LogAspect]
        public void SelectMenu(MenuModel selectedMenu)
        {
            try
            {
                if (Carousel == selectedMenu && selectedMenu != null)
                {
                    Menu = Device.Menus.FirstOrDefault(f => f.Type == selectedMenu.Type);
                    DeviceHandler.AddMenuUsage(Device.Id, Menu.Name);
                    Paper = Menu.Papers.FirstOrDefault();
                    DiscountVisiable = Menu.Discount ? Visibility.Visible : Visibility.Hidden;
                    NextMenuPage();
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in SelectMenu: " + e.Message);
            }
        }
        /// <summary>
        /// The paper is matched by Count against the current menu's papers. The payment page is
        /// shown by direct assignment, which leaves Navigations unchanged.
        /// </summary>
        [LogAspect]
        private void SelectPaper(PaperModel selectedPaper)
        {
            try
            {
                if (selectedPaper != null)
                {
                    Paper = Menu.Papers.FirstOrDefault(f => f.Count == selectedPaper.Count);
                    CurrentPage = new PaymentPage();
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in SelectPaper: " + e.Message);
            }
        }
        /// <summary>
        /// The device menu's payment of the same type replaces the tapped model, and
        /// NextPaymentPage then resets the amounts and starts that type's device.
        /// </summary>
        [LogAspect]
        private void SelectPayment(PaymentModel selectedPayment)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                if (selectedPayment != null)
                {
                    Payment = Menu.Payments.FirstOrDefault(f => f.Type == selectedPayment.Type);
                    NextPaymentPage();
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in SelectPayment: " + e.Message);
            }
        }
        /// <summary>
        /// Stores the chosen language on Device and closes the language panel; a null choice keeps
        /// the panel open.
        /// </summary>
        [LogAspect]
        private void SelectLanguage(LanguageModel selectLanguage)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                if (selectLanguage != null)
                {
                    Device.Language = selectLanguage;
                    LanguageVisiable = Visibility.Hidden;
                    LanguageVisiable = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in SelectLanguage: " + e.Message);
            }
        }
        /// <summary>
        /// Creates an empty BarcodeModel for keypad input, replacing any earlier code and zeroing
        /// the discount, then stops whichever payment device is running; PreviousDiscountPage
        /// restarts it on return. A null Payment throws on its Type and the error is logged.
        /// </summary>
        [LogAspect]
        private void OpenDiscountPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.BARCODE);
                Discount = 0;
                Barcode = new BarcodeModel();
                if (Payment.Type == PAYMENT_TYPES.POS)
                    StopPos();
                if (Payment.Type == PAYMENT_TYPES.CASH)
                    StopValidator();
                if (Payment.Type == PAYMENT_TYPES.QR)
                    StopQR();
                Navigations.Push(new DiscountPage());
                CurrentPage = Navigations.Peek();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in OpenDiscountPage: " + e.Message);
            }
        }
        /// <summary>
        /// The language panel is not modal: no blur, and the countdown keeps running while it is
        /// open.
        /// </summary>
        [LogAspect]
        private void OpenLanguagePopup()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                LanguageVisiable = Visibility.Visible;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in OpenLanguagePopup: " + e.Message);
            }
        }
        /// <summary>
        /// ShowDialog blocks until the popup closes. Meanwhile the page is blurred and the
        /// countdown paused, and this method reads no result from the popup. The destination and
        /// document popups below follow the same pattern.
        /// </summary>
        [LogAspect]
        private void OpenSourcePopup()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                BlurRadius = 10;
                IsRemainTimeEnable = false;
                var popup = new BiometricSourcePopup();
                popup.ShowDialog();
                BlurRadius = 0;
                IsRemainTimeEnable = true;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in OpenSourcePopup: " + e.Message);
            }
        }
        [LogAspect]
        private void OpenDestinationPopup()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                BlurRadius = 10;
                IsRemainTimeEnable = false;
                var popup = new BiometricDestinationPopup();
                popup.ShowDialog();
                BlurRadius = 0;
                IsRemainTimeEnable = true;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in OpenDestinationPopup: " + e.Message);
            }
        }
        [LogAspect]
        private void OpenDocumentPopup()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                BlurRadius = 10;
                IsRemainTimeEnable = false;
                var popup = new BiometricDocumentPopup();
                popup.ShowDialog();
                BlurRadius = 0;
                IsRemainTimeEnable = true;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in OpenDocumentPopup: " + e.Message);
            }
        }
        #endregion Pages

        #region CashValidator
        /// <summary>
        /// Called once for each accepted amount. The amount is recorded on the device and added to
        /// Paid, and RemainTime goes back to 120, so inserting money restarts the timeout.
        /// </summary>
        [LogAspect]
        public void OnStacked(object sender, double value)
        {
            try
            {
                // Convert.ToInt32 on a double rounds to the nearest integer, with ties going to
                // the even one, so 2.5 is recorded as 2 and 3.5 as 4.
                DeviceHandler.AddCash(Device.Id, Menu, Convert.ToInt32(value));
                Paid += value;
                Remain = Paper.Price - Paid - Discount;
                RemainTime = 120;
                // Overpayment is not carried forward. Remain is clamped at 0 for display while
                // Paid keeps the full sum. With price 150 and 100 already paid, a further 100
                // makes Paid 200 and Remain -50, shown as 0, and 200 + 0 >= 150 queues
                // NextCashPage.
                if (Remain < 0)
                    Remain = 0;
                if (Paid + Discount >= Paper.Price)
                {
                    // BeginInvoke queues the page change on the UI dispatcher and returns at once,
                    // so this handler does not wait for the camera page to open.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        NextCashPage();
                    }));
                }
            }
            catch (Exception e)
            {
                LogHandler.Log(e.ToString());
            }
        }
        #endregion CashValidator

        #region Pos
        /// <summary>
        /// Raised when the card terminal connects. Until end of day has been reported, each
        /// connection runs end of day. After EndOfDayCompleted sets PosEndOfDay, a connection
        /// instead requests Paper.Price - Discount; with price 150 and discount 30, that is 120.
        /// The 250 ms delay blocks the event's thread before either call.
        /// </summary>
        [LogAspect]
        public void Connected(object sender, EventArgs e)
        {
            try
            {
                if (!PosEndOfDay)
                {
                    Task.Delay(250).Wait();
                    HuginHandler.EndOfDay();
                }
                else
                {
                    Task.Delay(250).Wait();
                    HuginHandler.Payment(Paper.Price - Discount);
                }
            }
            catch (Exception f)
            {
                LogHandler.Log(f.ToString());
            }
        }
        /// <summary>
        /// Setting the flag before disconnecting means the next Connected event takes the payment
        /// branch instead of running end of day again.
        /// </summary>
        [LogAspect]
        public void EndOfDayCompleted(object sender, EventArgs e)
        {
            try
            {
                PosEndOfDay = true;
                Thread.Sleep(250);
                HuginHandler.Disconnect();
            }
            catch (Exception f)
            {
                LogHandler.Log(f.ToString());
            }
        }
        /// <summary>
        /// Terminal exceptions are only logged; no page change or state reset happens here.
        /// </summary>
        [LogAspect]
        public void ExceptionHandler(object sender, ExceptionModel e)
        {
            LogHandler.Log($"Pos Exception occurred: {e.Exception}");
        }
        /// <summary>
        /// Receives the terminal's result. responseInfo is used only in the failure log. On
        /// success, the amount recorded with the card data is Paper.Price - Discount cast to int,
        /// which truncates, so 149.9 becomes 149.
        /// </summary>
        [LogAspect]
        public void PaymentHandler(object sender, HuginPaymentResult e)
        {
            try
            {
                string responseInfo = $"PayResult: {e.PayResult}" + Environment.NewLine +
                                      $"Card: {e.Card}" + Environment.NewLine +
                                      $"TerminalId: {e.TerminalId}" + Environment.NewLine +
                                      $"BatchNo: {e.BatchNo}" + Environment.NewLine +
                                      $"StanNo: {e.StanNo}" + Environment.NewLine +
                                      $"AuthorizationCode: {e.AuthorizationCode}" + Environment.NewLine +
                                      $"Date: {e.Date}" + Environment.NewLine +
                                      $"Time: {e.Time}" + Environment.NewLine +
                                      $"ReferenceNo: {e.ReferanceNo}" + Environment.NewLine +
                                      $"MerchantId: {e.MerchantId}" + Environment.NewLine +
                                      $"AcquirerId: {e.AcquirerId}" + Environment.NewLine +
                                      $"PaymentType: {e.PaymentType}";

                if (e.IsSuccess)
                {
                    DeviceHandler.AddCreditCard(Device.Id, Menu, (int)(Paper.Price - Discount), e.Card, e.TerminalId, e.BatchNo, e.AuthorizationCode, e.Date, e.Time, e.ReferanceNo, e.MerchantId, e.AcquirerId, e.PaymentType);
                    // StopPos runs on the event's thread before the popup is queued, so the
                    // terminal is cancelled and disconnected, about three seconds, before the
                    // accept popup appears.
                    StopPos();
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BlurRadius = 10;
                        IsRemainTimeEnable = false;
                        var popup = new AcceptPaymentPopup();
                        popup.ShowDialog();
                        BlurRadius = 0;
                        IsRemainTimeEnable = true;
                        NextPosPage();
                    }));
                }
                else
                {
                    LogHandler.Log($"Payment failed. PayResult: {e.PayResult}. Additional info: {responseInfo}");
                    // On failure the payment state is reset and the terminal stopped in all cases.
                    // The abort popup and the return to payment selection happen only if the
                    // customer is still on PosPage, so a late result after leaving that page
                    // causes no navigation.
                    Payment = null;
                    Paid = 0;
                    Remain = Paper.Price;
                    Discount = 0;
                    Barcode = null;
                    StopPos();
                    if (CurrentPage is PosPage)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            BlurRadius = 10;
                            IsRemainTimeEnable = false;
                            var popup = new AbortPaymentPopup();
                            popup.ShowDialog();
                            BlurRadius = 0;
                            IsRemainTimeEnable = true;
                            Navigations.Push(new PaymentPage());
                            CurrentPage = Navigations.Peek();
                        }));
                    }
                }
            }
            catch (Exception f)
            {
                LogHandler.Log(f.ToString());
            }
        }
        /// <summary>
        /// Connects the cash validator. On failure it logs, shows an ErrorPopup with the message,
        /// resets the payment and pushes PaymentPage. NextPaymentPage and PreviousDiscountPage then
        /// reassign CurrentPage from the stack top, and that top is this PaymentPage.
        /// </summary>
        [LogAspect]
        public void StartValidator()
        {
            try
            {
                Player.Play(SOUND_TYPE.CASH);
                ValidatorResult result = ValidatorHandler.Connect();
                if (!result.Success)
                {
                    LogHandler.Log(result.Message ?? "", true);
                    BlurRadius = 10;
                    IsRemainTimeEnable = false;
                    var popup = new ErrorPopup(result.Message, 5);
                    popup.ShowDialog();
                    BlurRadius = 0;
                    IsRemainTimeEnable = true;
                    Payment = null;
                    Paid = 0;
                    Remain = Paper.Price;
                    Discount = 0;
                    Barcode = null;
                    Navigations.Push(new PaymentPage());
                    CurrentPage = Navigations.Peek();
                    return;
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in StartValidator: " + e.Message);
            }
        }
        [LogAspect]
        public void StopValidator()
        {
            try
            {
                ValidatorHandler.Disconnect();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in StopValidator: " + e.Message);
            }
        }
        /// <summary>
        /// Two background tasks run, so StartPos returns at once. One connects to the terminal; the
        /// other polls IsConnected with one-second waits for count 0 through 5. It returns as soon
        /// as a connection is seen. If there is still none at count 5, about five seconds after
        /// start, it cancels the token and queues an error popup, a payment reset and a return to
        /// payment selection.
        /// </summary>
        [LogAspect]
        public void StartPos()
        {
            try
            {
                var cancellationTokenSource = new CancellationTokenSource();
                Task.Run(() =>
                {
                    try
                    {
                        Player.Play(SOUND_TYPE.POS);
                        HuginHandler.Connect();
                    }
                    catch (OperationCanceledException) { }
                }, cancellationTokenSource.Token);

                Task.Run(() =>
                {
                    int count = 0;
                    while (count <= 5)
                    {
                        if (HuginHandler.IsConnected)
                            return;
                        else
                        {
                            if (!HuginHandler.IsConnected && count == 5)
                            {
                                cancellationTokenSource.Cancel();
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    BlurRadius = 10;
                                    IsRemainTimeEnable = false;
                                    var popup = new ErrorPopup("Pos cihazına bağlanılamadı.", 5);
                                    popup.ShowDialog();
                                    BlurRadius = 0;
                                    IsRemainTimeEnable = true;
                                    Payment = null;
                                    Paid = 0;
                                    Remain = Paper.Price;
                                    Discount = 0;
                                    Barcode = null;
                                    Navigations.Push(new PaymentPage());
                                    CurrentPage = Navigations.Peek();
                                }));
                            }
                        }
                        count++;
                        Task.Delay(1000).Wait();
                    }
                });
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in StartPos: " + e.Message);
            }
        }
        /// <summary>
        /// Cancels the terminal operation, waits three seconds while blocking the calling thread,
        /// then disconnects. Every caller pays this delay, including command handlers such as
        /// OpenDiscountPage and PreviousPosPage, StopDevices at timeout, and PaymentHandler.
        /// </summary>
        [LogAspect]
        public void StopPos()
        {
            try
            {
                HuginHandler.Cancel();
                Task.Delay(3000).Wait();
                HuginHandler.Disconnect();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in StopPos: " + e.Message);
            }
        }
        #endregion Pos

        #region QR
        [LogAspect]
        public void StartQR()
        {
            try
            {

            }
            catch (Exception e)
            {
                LogHandler.Log("Error initializing scanner: " + e.Message);
            }
        }
        [LogAspect]
        public void StopQR()
        {
            try
            {

            }
            catch (Exception e)
            {
                LogHandler.Log($"Error closing scanner: {e.Message}");
            }
        }
        #endregion QR

        #region Barcode
        /// <summary>
        /// Appends the pressed key's string to the code. Non-string parameters are ignored, and so
        /// is a press made before OpenDiscountPage has created the model.
        /// </summary>
        [LogAspect]
        public void BarcodeKeyPress(object param)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                string keyValue = param as string;
                if (keyValue != null && Barcode != null)
                    Barcode.Barcode += keyValue;
            }
            catch (Exception e)
            {
                LogHandler.Log(e.ToString());
            }
        }
        /// <summary>
        /// Removes the last character; an empty code stays empty. A null Barcode.Barcode throws on
        /// Length, and the catch logs it.
        /// </summary>
        [LogAspect]
        public void BarcodeKeyPressDelete()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                if (Barcode != null && Barcode.Barcode.Length > 0)
                    Barcode.Barcode = Barcode.Barcode.Substring(0, Barcode.Barcode.Length - 1);
            }
            catch (Exception e)
            {
                LogHandler.Log(e.ToString());
            }
        }
        /// <summary>
        /// Checks the typed code with DeviceHandler.CheckBarcode for this menu type, and the result
        /// replaces the model. A null Barcode here throws on Barcode.Barcode, so the catch below
        /// shows its message.
        /// </summary>
        [LogAspect]
        public void BarcodeKeyPressEnter()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                Barcode = DeviceHandler.CheckBarcode((int)Menu.Type, Barcode.Barcode);
                if (Barcode != null)
                {
                    // The discount is a percentage of the full price, truncated by the int cast.
                    // Price 150 at 20 % gives 30, so with nothing paid Remain is 120. Price 99 at
                    // 15 % gives 14.85, which becomes 14, so Remain is 85. Money already inserted,
                    // Paid, is subtracted as well.
                    decimal discountPercentage = (decimal)Barcode.Discount;
                    decimal paymentAmount = (decimal)Paper.Price * discountPercentage / 100;
                    Discount = (int)paymentAmount;
                    Remain = Paper.Price - Paid - Discount;
                }
                else
                {
                    // A rejected code shows BarcodeErrorPopup and clears the discount, leaving
                    // Remain = Price - Paid, which is normally above zero, so the check below
                    // returns the customer to the payment page.
                    BlurRadius = 10;
                    IsRemainTimeEnable = false;
                    var popup = new BarcodeErrorPopup("Geçersiz barkod\nBarkod numarasını kontrol edip tekrar deneyin");
                    popup.ShowDialog();
                    IsRemainTimeEnable = true;
                    BlurRadius = 0;
                    Remain = Paper.Price - Paid;
                    Discount = 0;
                }
                // The decision is queued on the dispatcher. Zero or less goes on to the camera
                // through NextDiscountPage, and anything else goes back to the payment page, where
                // PreviousDiscountPage restarts the device.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (Remain <= 0)
                        NextDiscountPage();
                    else
                        PreviousDiscountPage();
                }));
            }
            catch (Exception e)
            {
                // When the lookup or its follow-up throws, the exception message itself is shown
                // in BarcodeErrorPopup, and the customer stays on the discount page.
                BlurRadius = 10;
                IsRemainTimeEnable = false;
                var popup = new BarcodeErrorPopup(e.Message);
                popup.ShowDialog();
                IsRemainTimeEnable = true;
                BlurRadius = 0;
                LogHandler.Log(e.ToString());
            }
        }
        #endregion Barcode

        #region Palleteme
        /// <summary>
        /// Switches tabs: the chosen tab gets the highlight colour, the lifted margin and Visible,
        /// and the other two get the dark colour, zero margins and Collapsed. ShowTheme and
        /// ShowSticker repeat this pattern with the roles moved.
        /// </summary>
        [LogAspect]
        private void ShowPallete()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                PalleteUnderlineColor = "#F580C8";
                ThemeUnderlineColor = "#252627";
                StickerUnderlineColor = "#252627";
                PalleteVisiable = Visibility.Visible;
                ThemeVisiable = Visibility.Collapsed;
                StickerVisiable = Visibility.Collapsed;
                PalleteThickness = new Thickness(0, -10, 0, 0);
                ThemeThickness = new Thickness(0, 0, 0, 0);
                StickerThickness = new Thickness(0, 0, 0, 0);
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in ShowPallete: " + e.Message);
            }
        }
        [LogAspect]
        private void ShowTheme()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                PalleteUnderlineColor = "#252627";
                ThemeUnderlineColor = "#F580C8";
                StickerUnderlineColor = "#252627";
                PalleteVisiable = Visibility.Collapsed;
                ThemeVisiable = Visibility.Visible;
                StickerVisiable = Visibility.Collapsed;
                PalleteThickness = new Thickness(0, 0, 0, 0);
                ThemeThickness = new Thickness(0, -10, 0, 0);
                StickerThickness = new Thickness(0, 0, 0, 0);
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in ShowTheme: " + e.Message);
            }
        }
        [LogAspect]
        private void ShowSticker()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                PalleteUnderlineColor = "#252627";
                ThemeUnderlineColor = "#252627";
                StickerUnderlineColor = "#F580C8";
                PalleteVisiable = Visibility.Collapsed;
                ThemeVisiable = Visibility.Collapsed;
                StickerVisiable = Visibility.Visible;
                PalleteThickness = new Thickness(0, 0, 0, 0);
                ThemeThickness = new Thickness(0, 0, 0, 0);
                StickerThickness = new Thickness(0, -10, 0, 0);
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in ShowSticker: " + e.Message);
            }
        }
        /// <summary>
        /// A single choice: every pallet is cleared, then the first one with the same Background is
        /// marked and the preview redrawn. If none matches, all pallets stay cleared and the
        /// preview is not redrawn. A null parameter throws in the lambda after the clearing, so in
        /// that case too every pallet ends up cleared.
        /// </summary>
        [LogAspect]
        private void SelectPallete(PalleteModel selectedPalette)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                foreach (var ks in Menu.Pallets)
                    ks.IsSelected = false;
                var palette = Menu.Pallets.FirstOrDefault(f => f.Background == selectedPalette.Background);
                if (palette != null)
                {
                    palette.IsSelected = true;
                    GeneratePreview();
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in SelectPallete: " + e.Message);
            }
        }
        /// <summary>
        /// A toggle matched by Preview. Tapping the selected theme clears it and leaves no theme;
        /// for FILMARK, GeneratePreview then reselects the first one. Tapping another theme makes
        /// it the only selected one, and the preview is redrawn in both cases.
        /// </summary>
        [LogAspect]
        private void SelectTheme(ThemeModel selectedTheme)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                var isThemeSelected = Menu.Themes.FirstOrDefault(f => f.Preview == selectedTheme.Preview && f.IsSelected);
                if (isThemeSelected != null)
                    isThemeSelected.IsSelected = false;
                else
                {
                    foreach (var item in Menu.Themes)
                        item.IsSelected = false;
                    var theme = Menu.Themes.FirstOrDefault(f => f.Preview == selectedTheme.Preview);
                    if (theme != null)
                        theme.IsSelected = true;
                }
                GeneratePreview();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in SelectTheme: " + e.Message);
            }
        }
        /// <summary>
        /// A toggle with a per-type limit matched by Sticker. Tapping a selected sticker always
        /// deselects it. A new selection is refused when the menu already has its limit, and these
        /// limits equal the photo counts in TakePicture. For POSTCARD, four selected stickers block
        /// a fifth. Menu types not listed, such as PASSPHOTO, have no limit.
        /// </summary>
        [LogAspect]
        private void SelectSticker(StickerModel selectedSticker)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                var isStickerSelected = Menu.Stickers.FirstOrDefault(f => f.Sticker == selectedSticker.Sticker && f.IsSelected);
                if (isStickerSelected != null)
                    isStickerSelected.IsSelected = false;
                else
                {
                    var counter = Menu.Stickers.Count(s => s.IsSelected);
                    // The early return also skips GeneratePreview, since nothing changed.
                    if ((counter >= 3 && Menu.Type == MENU_TYPES.PHOTOROLL) ||
                        (counter >= 2 && Menu.Type == MENU_TYPES.POLACARD) ||
                        (counter >= 2 && Menu.Type == MENU_TYPES.FILMARK) ||
                        (counter >= 3 && Menu.Type == MENU_TYPES.CINEDATE) ||
                        (counter >= 3 && Menu.Type == MENU_TYPES.RETROFILM) ||
                        (counter >= 3 && Menu.Type == MENU_TYPES.LOVECARD) ||
                        (counter >= 4 && Menu.Type == MENU_TYPES.POSTCARD) ||
                        (counter >= 2 && Menu.Type == MENU_TYPES.BOOKMARK))
                        return;
                    var sticker = Menu.Stickers.FirstOrDefault(f => f.Sticker == selectedSticker.Sticker);
                    if (sticker != null)
                        sticker.IsSelected = true;
                }
                GeneratePreview();
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in SelectSticker: " + e.Message);
            }
        }
        #endregion Palleteme

        #region Camera
        /// <summary>
        /// Connects the camera for Device.Camera.Type and subscribes this view model's handlers,
        /// then waits 250 ms, starts live view and turns the lights on. A failed connection is
        /// logged and returns false, with no lights turned on. Each call adds another subscription,
        /// so OpenSession must be paired with CloseSession, or every frame and download is handled
        /// more than once.
        /// </summary>
        [LogAspect]
        public bool OpenSession()
        {
            try
            {
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    var connectResult = CanonCameraHandler.Instance.Connect();
                    if (!connectResult.Success)
                    {
                        LogHandler.Log(connectResult.Message ?? "", true);
                        return false;
                    }
                    CanonCameraHandler.Instance.MainCamera.DownloadReady += MainCamera_DownloadReady;
                    CanonCameraHandler.Instance.MainCamera.LiveViewUpdated += MainCamera_LiveViewUpdated;
                    CanonCameraHandler.Instance.MainCamera.StateChanged += MainCamera_StateChanged;
                    Task.Delay(250).Wait();
                }
                if (Device.Camera.Type == CAMERA_TYPES.LOGITECH)
                {
                    CameraHandlerResult connectResult = LogitechCameraHandler.Instance.Connect();
                    if (!connectResult.Success)
                    {
                        LogHandler.Log(connectResult.Message ?? "", true);
                        return false;
                    }
                    LogitechCameraHandler.Instance.OnFrameReceived += Instance_OnFrameReceived;
                    LogitechCameraHandler.Instance.OnSnapshot += Instance_OnSnapshot;
                    LogitechCameraHandler.Instance.OnFpsUpdated += Instance_OnFpsUpdated;
                    Task.Delay(250).Wait();
                }
                StartLiveView();
                OpenLight();
                return true;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in OpenSession: " + e.Message);
                return false;
            }
        }
        [LogAspect]
        public void Settings()
        {
            try
            {
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {

                }
            }
            catch (Exception e)
            {
                LogHandler.Log(e.Message);
            }
        }
        /// <summary>
        /// Turns the lights off first, waits 250 ms, detaches the handlers and then disconnects the
        /// camera. It runs before printing, on a camera Shutdown event and at timeout through
        /// StopDevices.
        /// </summary>
        [LogAspect]
        public void CloseSession()
        {
            try
            {
                CloseLight();
                Task.Delay(250).Wait();

                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    CanonCameraHandler.Instance.MainCamera.DownloadReady -= MainCamera_DownloadReady;
                    CanonCameraHandler.Instance.MainCamera.LiveViewUpdated -= MainCamera_LiveViewUpdated;
                    CanonCameraHandler.Instance.MainCamera.StateChanged -= MainCamera_StateChanged;
                    var connectResult = CanonCameraHandler.Instance.Disconnect();
                    if (!connectResult.Success)
                    {
                        LogHandler.Log(connectResult.Message ?? "", false);
                        return;
                    }
                }

                if (Device.Camera.Type == CAMERA_TYPES.LOGITECH)
                {
                    LogitechCameraHandler.Instance.OnFrameReceived -= Instance_OnFrameReceived;
                    LogitechCameraHandler.Instance.OnSnapshot -= Instance_OnSnapshot;
                    LogitechCameraHandler.Instance.OnFpsUpdated -= Instance_OnFpsUpdated;
                    var connectResult = LogitechCameraHandler.Instance.Disconnect();
                    if (!connectResult.Success)
                    {
                        LogHandler.Log(connectResult.Message ?? "", false);
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in CloseSession: " + e.Message);
            }
        }
        /// <summary>
        /// For CANON, OpenSession is called first when there is no camera object or its session is
        /// closed. OpenSession itself ends by calling StartLiveView, so the two methods can call
        /// each other. The capture button is enabled only when live view started, or when the
        /// camera type is neither of the two handled here.
        /// </summary>
        [LogAspect]
        public void StartLiveView()
        {
            try
            {
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    if (CanonCameraHandler.Instance.MainCamera == null || !CanonCameraHandler.Instance.MainCamera.SessionOpen)
                        OpenSession();

                    var connectLiveViewResult = CanonCameraHandler.Instance.StartLiveView();
                    if (!connectLiveViewResult.Success)
                    {
                        LogHandler.Log(connectLiveViewResult.Message ?? "", false);
                        return;
                    }
                }

                if (Device.Camera.Type == CAMERA_TYPES.LOGITECH)
                {
                    var connectLiveViewResult = LogitechCameraHandler.Instance.StartLiveView();
                    if (!connectLiveViewResult.Success)
                    {
                        LogHandler.Log(connectLiveViewResult.Message ?? "", false);
                        return;
                    }
                }
                CaptureButtonEnable = true;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in StartLiveView: " + e.Message);
            }
        }
        /// <summary>
        /// Handles only the CANON type. For LOGITECH this does nothing, so frames keep arriving
        /// during a capture run. On success the last frame is cleared and the capture button
        /// disabled until StartLiveView enables it again.
        /// </summary>
        [LogAspect]
        public void StopLiveView()
        {
            try
            {
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    var closeLiveViewResult = CanonCameraHandler.Instance.StopLiveView();
                    if (!closeLiveViewResult.Success)
                    {
                        LogHandler.Log(closeLiveViewResult.Message ?? "", false);
                        return;
                    }
                    else
                    {
                        LiveView = null;
                        CaptureButtonEnable = false;
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.Log(e.Message);
            }
        }
        /// <summary>
        /// Starts a timed multi-shot run. The UI is set up on the calling thread, and a background
        /// task then takes the menu type's number of photos. Photos arrive later through the
        /// download or snapshot handler, which finishes the run once Captureds holds enough.
        /// </summary>
        [LogAspect]
        public void TakePicture()
        {
            try
            {
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    Player.Play(SOUND_TYPE.CAMERA);
                    LiveViewInfoText = "Kameraya bakın";
                    RemainTime = 120;
                    LiveViewVisiable = Visibility.Hidden;
                    CaptureTimeVisiable = Visibility.Visible;
                    PrintVisiable = Visibility.Hidden;
                    Captureds.Clear();
                    StopLiveView();
                    Task.Run(() =>
                    {
                        int count = 0;
                        // Photos per menu type. These match the sticker limits in SelectSticker
                        // and the dictionaries in both photo handlers. Types not listed, such as
                        // PASSPHOTO, get 0, so the loop is skipped and only the visibility reset
                        // below runs.
                        switch (Menu.Type)
                        {
                            case MENU_TYPES.PHOTOROLL: count = 3; break;
                            case MENU_TYPES.POLACARD: count = 2; break;
                            case MENU_TYPES.FILMARK: count = 2; break;
                            case MENU_TYPES.CINEDATE: count = 3; break;
                            case MENU_TYPES.RETROFILM: count = 3; break;
                            case MENU_TYPES.LOVECARD: count = 3; break;
                            case MENU_TYPES.POSTCARD: count = 4; break;
                            case MENU_TYPES.BOOKMARK: count = 2; break;
                        }
                        // Each round counts RemainCaptureTime from 3 to 0 over three seconds,
                        // shows the flash overlay, fires TakePhoto and waits one second. For
                        // PHOTOROLL, three rounds take about 12 seconds plus the camera's own
                        // time. A failed TakePhoto is logged and ends the run, and photos already
                        // taken stay in Captureds.
                        while (count > 0)
                        {
                            RemainCaptureTime = 3;
                            while (RemainCaptureTime >= 1)
                            {
                                Task.Delay(1000).Wait();
                                RemainCaptureTime--;
                            }
                            CaptureTimeVisiable = Visibility.Hidden;
                            BoomVisiable = Visibility.Visible;
                            // The session is reopened before a shot if the camera object is
                            // missing or its session has closed, for example after a Shutdown
                            // state event ran CloseSession.
                            if (CanonCameraHandler.Instance.MainCamera == null || !CanonCameraHandler.Instance.MainCamera.SessionOpen)
                                OpenSession();
                            CameraHandlerResult connectResult = CanonCameraHandler.Instance.TakePhoto();
                            if (!connectResult.Success)
                            {
                                LogHandler.Log(connectResult.Message ?? "", false);
                                return;
                            }
                            Task.Delay(1000).Wait();
                            BoomVisiable = Visibility.Hidden;
                            CaptureTimeVisiable = Visibility.Visible;
                            count--;
                        }
                        RemainCaptureTime = 3;
                        LiveViewVisiable = Visibility.Visible;
                        CaptureTimeVisiable = Visibility.Hidden;
                    });
                }

                // For this camera type the live view stays visible and running, since StopLiveView
                // does nothing here. The capture button stays disabled until Instance_OnSnapshot
                // has enough photos.
                if (Device.Camera.Type == CAMERA_TYPES.LOGITECH)
                {
                    Player.Play(SOUND_TYPE.CAMERA);
                    LiveViewInfoText = "Kameraya bakın";
                    RemainTime = 120;
                    LiveViewVisiable = Visibility.Visible;
                    CaptureTimeVisiable = Visibility.Visible;
                    PrintVisiable = Visibility.Hidden;
                    Captureds.Clear();
                    CaptureButtonEnable = false;
                    StopLiveView();
                    Task.Run(() =>
                    {
                        int count = 0;
                        switch (Menu.Type)
                        {
                            case MENU_TYPES.PHOTOROLL: count = 3; break;
                            case MENU_TYPES.POLACARD: count = 2; break;
                            case MENU_TYPES.FILMARK: count = 2; break;
                            case MENU_TYPES.CINEDATE: count = 3; break;
                            case MENU_TYPES.RETROFILM: count = 3; break;
                            case MENU_TYPES.LOVECARD: count = 3; break;
                            case MENU_TYPES.POSTCARD: count = 4; break;
                            case MENU_TYPES.BOOKMARK: count = 2; break;
                        }
                        while (count > 0)
                        {
                            RemainCaptureTime = 3;
                            while (RemainCaptureTime > 0)
                            {
                                Task.Delay(1000).Wait();
                                RemainCaptureTime--;
                            }
                            if (Device.Camera.Type == CAMERA_TYPES.LOGITECH)
                            {
                                var connectResult = LogitechCameraHandler.Instance.TakePhoto();
                                // The shutter sound plays right after TakePhoto returns, before
                                // its result is checked, so it also plays for a failed shot.
                                Player.Play(SOUND_TYPE.SHUTTER);
                                if (!connectResult.Success)
                                {
                                    LogHandler.Log(connectResult.Message ?? "", false);
                                    return;
                                }
                            }
                            CaptureTimeVisiable = Visibility.Hidden;
                            BoomVisiable = Visibility.Visible;
                            Task.Delay(1000).Wait();
                            BoomVisiable = Visibility.Hidden;
                            CaptureTimeVisiable = Visibility.Visible;
                            count--;
                        }
                        RemainCaptureTime = 3;
                        LiveViewVisiable = Visibility.Visible;
                        CaptureTimeVisiable = Visibility.Hidden;
                    });
                }
            }
            catch (Exception e)
            {
                LogHandler.Log(e.Message);
            }
        }
        /// <summary>
        /// A camera shutdown closes the session: the lights go off and the handlers are detached.
        /// </summary>
        [LogAspect]
        private void MainCamera_StateChanged(EOSDigital.API.Camera sender, StateEventID eventID, int parameter)
        {
            try
            {
                if (eventID == StateEventID.Shutdown)
                    CloseSession();
            }
            catch (Exception e)
            {
                LogHandler.Log(e.Message);
            }
        }
        /// <summary>
        /// Each live view frame is decoded with OnLoad, so it is fully read before the stream
        /// wrapper is disposed. It is rotated and mirrored, copied into a frozen WriteableBitmap
        /// and published. The finally block forces a full garbage collection after every frame,
        /// success or failure, and waits for finalizers on this thread.
        /// </summary>
        private void MainCamera_LiveViewUpdated(Camera sender, System.IO.Stream img)
        {
            try
            {
                img.Position = 0; // Ensure position is set to begin for reading
                using (var wrapStream = new WrapStream(img))
                {
                    BitmapFrame frame = BitmapFrame.Create(wrapStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    TransformGroup group = new TransformGroup();
                    // The group applies its children in order, rotation first and then the
                    // horizontal mirror, so the result is the rotated frame mirrored left to
                    // right.
                    group.Children.Add(new RotateTransform(90.0));
                    group.Children.Add(new ScaleTransform(-1, 1));
                    var bitmap = new TransformedBitmap(frame, group);
                    WriteableBitmap writeableBitmap = new WriteableBitmap(bitmap);
                    writeableBitmap.Freeze(); // If the WriteableBitmap is created on a non-UI thread and needs to be used on the UI thread.
                    LiveView = writeableBitmap;
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred while MainCamera_LiveViewUpdated: " + e.Message);
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        /// <summary>
        /// These frames arrive as GDI+ bitmaps and are turned into WPF images through an in-memory
        /// JPEG round trip. They are mirrored only, not rotated as the CANON frames are. A null
        /// frame is ignored.
        /// </summary>
        private void Instance_OnFrameReceived(System.Drawing.Bitmap frame)
        {
            try
            {
                if (frame == null)
                    return;

                using (var memoryStream = new MemoryStream())
                {
                    frame.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    BitmapFrame bitmapFrame = BitmapFrame.Create(memoryStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    TransformedBitmap transformedBitmap = new TransformedBitmap(bitmapFrame, new ScaleTransform(-1, 1));
                    WriteableBitmap writeableBitmap = new WriteableBitmap(transformedBitmap);

                    writeableBitmap.Freeze(); // If the WriteableBitmap is created on a non-UI thread and needs to be used on the UI thread.
                    LiveView = writeableBitmap;
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in Instance_OnFrameReceived: " + e.Message);
            }
        }
        /// <summary>
        /// Saves a Logitech still under LocalApplicationData\RalveRel\Captureds. Once this run has
        /// enough photos for the menu type, it renders the preview and re-enables capture.
        /// </summary>
        [LogAspect]
        private void Instance_OnSnapshot(System.Drawing.Bitmap frame)
        {
            try
            {
                string localApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string ralveRelPath = Path.Combine(localApplicationDataPath, "RalveRel", "Captureds");
                if (!Directory.Exists(ralveRelPath))
                    Directory.CreateDirectory(ralveRelPath);
                string fileName = Path.Combine(ralveRelPath, $"photo_{DateTime.Now:yyyyMMddHHmmss}.png");
                // The filters work on a copy, not on the incoming frame: a Gaussian sharpen with
                // sigma 2, then ContrastCorrection(10), then BrightnessCorrection(10), each
                // applied in place. Disposing the copy after the PNG save leaves the caller's
                // bitmap untouched.
                using (System.Drawing.Bitmap flipped = new System.Drawing.Bitmap(frame))
                {
                    GaussianSharpen sharpenFilter = new GaussianSharpen();
                    sharpenFilter.Sigma = 2;
                    sharpenFilter.ApplyInPlace(flipped);

                    ContrastCorrection contrastFilter = new ContrastCorrection(10);
                    contrastFilter.ApplyInPlace(flipped);

                    BrightnessCorrection brightnessFilter = new BrightnessCorrection(10);
                    brightnessFilter.ApplyInPlace(flipped);

                    flipped.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
                }
                Captureds.Insert(0, fileName);

                // The required counts repeat those in TakePicture. For LOVECARD the third saved
                // snapshot makes Count 3, which renders the preview, restarts live view, enables
                // capture and shows the print button. Every later snapshot passes the check again,
                // and types not in the dictionary never pass it.
                var maximumPhotos = new Dictionary<MENU_TYPES, int>
                {
                    { MENU_TYPES.PHOTOROLL, 3 },
                    { MENU_TYPES.POLACARD, 2 },
                    { MENU_TYPES.FILMARK, 2 },
                    { MENU_TYPES.CINEDATE, 3 },
                    { MENU_TYPES.RETROFILM, 3 },
                    { MENU_TYPES.LOVECARD, 3 },
                    { MENU_TYPES.POSTCARD, 4 },
                    { MENU_TYPES.BOOKMARK, 2 }
                };
                if (maximumPhotos.TryGetValue(Menu.Type, out int requiredCount) && Captureds.Count >= requiredCount)
                {
                    GeneratePreview();
                    StartLiveView();
                    CaptureButtonEnable = true;
                    PrintVisiable = Visibility.Visible;
                    LiveViewInfoText = "Seçimlerinizi yapın";
                }
            }
            catch (Exception e)
            {
                // Capture is enabled again on failure, because TakePicture disabled the button for
                // this camera type and only the completion branch above would enable it.
                CaptureButtonEnable = true;
                LogHandler.Log("Error while handling photo in Instance_OnPhotoTaken: " + e.Message);
            }
        }
        /// <summary>
        /// A CANON photo is downloaded into the Captureds folder under the camera's own file name,
        /// rotated if needed and inserted newest first. The completion check is the same as in
        /// Instance_OnSnapshot, except that the capture button comes back through StartLiveView
        /// instead of being set here.
        /// </summary>
        [LogAspect]
        private void MainCamera_DownloadReady(Camera sender, DownloadInfo Info)
        {
            try
            {
                string localApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string ralveRelPath = Path.Combine(localApplicationDataPath, "RalveRel", "Captureds");
                if (!Directory.Exists(ralveRelPath))
                    Directory.CreateDirectory(ralveRelPath);
                sender.DownloadFile(Info, ralveRelPath);
                var photoPath = Path.Combine(ralveRelPath, Info.FileName);
                CanonCameraHandler.RotateImageIfNeeded(photoPath);
                Captureds.Insert(0, photoPath);

                var maximumPhotos = new Dictionary<MENU_TYPES, int>
                {
                    { MENU_TYPES.PHOTOROLL, 3 },
                    { MENU_TYPES.POLACARD, 2 },
                    { MENU_TYPES.FILMARK, 2 },
                    { MENU_TYPES.CINEDATE, 3 },
                    { MENU_TYPES.RETROFILM, 3 },
                    { MENU_TYPES.LOVECARD, 3 },
                    { MENU_TYPES.POSTCARD, 4 },
                    { MENU_TYPES.BOOKMARK, 2 }
                };
                if (maximumPhotos.TryGetValue(Menu.Type, out int requiredCount) && Captureds.Count >= requiredCount)
                {
                    GeneratePreview();
                    StartLiveView();
                    PrintVisiable = Visibility.Visible;
                    LiveViewInfoText = "Seçimlerinizi yapın";
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("Error download photo from DeviceManager_PhotoCaptured: " + e.Message);
            }
        }
        /// <summary>
        /// Shows the Logitech handler's frame rate as text, using the double's default formatting.
        /// </summary>
        private void Instance_OnFpsUpdated(double obj) => Fps = "FPS: " + obj.ToString();
        #endregion Camera

        #region Light
        /// <summary>
        /// Sends four pin and value pairs in a fixed order: front, top, back, init. RASPI receives
        /// the configured values unchanged. ARDUINO treats them as percentages and scales them to
        /// 0–255 with integer arithmetic, so 40 becomes 40 * 255 / 100 = 102 and 100 becomes 255.
        /// Any other light type sends nothing.
        /// </summary>
        [LogAspect]
        public void OpenLight()
        {
            try
            {
                var lights = new List<Tuple<int, int>>();
                switch (Device.Light.Type)
                {
                    case LIGHT_TYPES.RASPI:
                        lights = new List<Tuple<int, int>>()
                        {
                            new Tuple<int, int>(Device.Light.FrontPin,  Device.Light.OpenFrontPwm),
                            new Tuple<int, int>(Device.Light.TopPin, Device.Light.OpenTopPwm),
                            new Tuple<int, int>(Device.Light.BackPin, Device.Light.OpenBackPwm),
                            new Tuple<int, int>(Device.Light.InitPin, Device.Light.OpenInitPwm)
                        };
                        RaspberryResult raspResult = RaspberryHandler.Send(lights);
                        if (!raspResult.Success)
                            LogHandler.Log(raspResult.Message ?? "", true);
                        break;
                    case LIGHT_TYPES.ARDUINO:
                        lights = new List<Tuple<int, int>>()
                        {
                            new Tuple<int, int>(Device.Light.FrontPin, Device.Light.OpenFrontPwm * 255 / 100),
                            new Tuple<int, int>(Device.Light.TopPin, Device.Light.OpenTopPwm * 255 / 100),
                            new Tuple<int, int>(Device.Light.BackPin, Device.Light.OpenBackPwm * 255 / 100),
                            new Tuple<int, int>(Device.Light.InitPin, Device.Light.OpenInitPwm * 255 / 100)
                        };
                        ArduinoResult arduinoResult = ArduinoHandler.Send(lights);
                        if (!arduinoResult.Success)
                            LogHandler.Log(arduinoResult.Message ?? "", false);
                        break;
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("Error while opening the light: " + e.Message);
            }
        }
        /// <summary>
        /// Mirrors OpenLight with the Close values, using the same pin order and the same
        /// percentage scaling for ARDUINO.
        /// </summary>
        [LogAspect]
        public void CloseLight()
        {
            try
            {
                var lights = new List<Tuple<int, int>>();
                switch (Device.Light.Type)
                {
                    case LIGHT_TYPES.RASPI:
                        lights = new List<Tuple<int, int>>()
                        {
                            new Tuple<int, int>(Device.Light.FrontPin, Device.Light.CloseFrontPwm),
                            new Tuple<int, int>(Device.Light.TopPin, Device.Light.CloseTopPwm),
                            new Tuple<int, int>(Device.Light.BackPin, Device.Light.CloseBackPwm),
                            new Tuple<int, int>(Device.Light.InitPin, Device.Light.CloseInitPwm)
                        };
                        RaspberryResult raspResult = RaspberryHandler.Send(lights);
                        if (!raspResult.Success)
                            LogHandler.Log(raspResult.Message ?? "", false);
                        break;
                    case LIGHT_TYPES.ARDUINO:
                        lights = new List<Tuple<int, int>>()
                        {
                            new Tuple<int, int>(Device.Light.FrontPin, Device.Light.CloseFrontPwm * 255 / 100),
                            new Tuple<int, int>(Device.Light.TopPin, Device.Light.CloseTopPwm * 255 / 100),
                            new Tuple<int, int>(Device.Light.BackPin, Device.Light.CloseBackPwm * 255 / 100),
                            new Tuple<int, int>(Device.Light.InitPin, Device.Light.CloseInitPwm * 255 / 100)
                        };
                        ArduinoResult arduinoResult = Manager.ArduinoHandlers.ArduinoHandler.Send(lights);
                        if (!arduinoResult.Success)
                            LogHandler.Log(arduinoResult.Message ?? "", false);
                        break;
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("Error while closing the light: " + e.Message);
            }
        }
        /// <summary>
        /// Turns the lights on, blocks the calling thread for three seconds, then turns them off.
        /// </summary>
        [LogAspect]
        public void FlashLight()
        {
            try
            {
                OpenLight();
                Task.Delay(3000).Wait();
                CloseLight();
            }
            catch (Exception e)
            {
                LogHandler.Log(e.Message);
            }
        }
        #endregion Light

        #region Printer
        /// <summary>
        /// Renders the on-screen preview from the current photos and selections into a new file
        /// under LocalApplicationData\RalveRel\Print. Called after every selection change and when
        /// enough photos have arrived.
        /// </summary>
        [LogAspect]
        public void GeneratePreview()
        {
            try
            {
                // FILMARK layouts always get a theme. If none is selected, the first one in the
                // order shuffled when the camera page opened is marked, so it also shows as
                // selected on screen. An empty theme list makes First throw, and the preview stays
                // unchanged.
                if (Menu.Type == MENU_TYPES.FILMARK)
                {
                    bool themeIsSelected = Menu.Themes.Any(f => f.IsSelected);
                    if (!themeIsSelected)
                        Menu.Themes.First().IsSelected = true;
                }
                // With no pallet or theme selected, these pass empty strings to ImageHandler
                // instead of null.
                var foreground = Menu.Pallets.FirstOrDefault(f => f.IsSelected)?.Foreground ?? "";
                var color = Menu.Pallets.FirstOrDefault(f => f.IsSelected)?.Background ?? "";
                var background = Menu.Themes.FirstOrDefault(f => f.IsSelected)?.Print ?? "";

                string localApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string printFolderPath = Path.Combine(localApplicationDataPath, "RalveRel", "Print");
                if (!Directory.Exists(printFolderPath))
                    Directory.CreateDirectory(printFolderPath);
                // Each call writes to a new GUID file name; earlier preview files are not deleted
                // here.
                PreviewPrintImagePath = Path.Combine(printFolderPath, $"{Guid.NewGuid()}.jpg");

                // Captureds.ToList hands ImageHandler a separate list, so photos inserted by the
                // camera handlers during rendering do not change the list being read. Only the
                // selected stickers are passed.
                var request = new ImageProcessRequest
                {
                    Foreground = foreground,
                    Color = color,
                    Background = background,
                    Captureds = Captureds.ToList(),
                    Stickers = Menu.Stickers.Where(f => f.IsSelected).Select(f => f.Sticker).ToList(),
                    FilePath = PreviewPrintImagePath,
                    IsPreview = true
                };
                ImageProcessResponse response = new ImageProcessResponse();
                switch (Menu.Type)
                {
                    case MENU_TYPES.PHOTOROLL: response = ImageHandler.Photoroll(request); break;
                    case MENU_TYPES.POLACARD: response = ImageHandler.Polacard(request); break;
                    case MENU_TYPES.FILMARK: response = ImageHandler.Filmark(request); break;
                    case MENU_TYPES.CINEDATE: response = ImageHandler.Cinedate(request); break;
                    case MENU_TYPES.RETROFILM: response = ImageHandler.Retrofilm(request); break;
                    case MENU_TYPES.LOVECARD: response = ImageHandler.Lovecard(request); break;
                    case MENU_TYPES.POSTCARD: response = ImageHandler.Postcard(request); break;
                    case MENU_TYPES.BOOKMARK: response = ImageHandler.Bookmark(request); break;
                }

                if (response.Success)
                {
                    // The previous GDI+ preview is disposed before it is replaced. response.Image
                    // is copied into a new Bitmap and then disposed, so PreviewPrintImage does not
                    // depend on the response's image.
                    PreviewPrintImage?.Dispose();
                    PreviewPrintImage = new System.Drawing.Bitmap(response.Image);
                    // PNG bytes go into memory. With the OnLoad cache option, EndInit reads the
                    // whole stream, so the stream can be disposed at the end of the block. Freeze
                    // makes the image usable from threads other than the one that built it.
                    using (var memory = new MemoryStream())
                    {
                        response.Image.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        memory.Position = 0;
                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = memory;
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                        Preview = bitmapImage;
                    }
                    response.Image.Dispose();
                }
                else
                    Preview = null;
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in GeneratePreview: " + e.Message);
            }
        }
        [LogAspect]
        public void GeneratePrint()
        {
            try
            {
                // Cleared first, so a layout that fails leaves no image of an earlier customer
                // for Print.
                OrginalPrintImage = null;
                // Applies the same FILMARK theme rule as GeneratePreview, so the print matches
                // what was previewed.
                if (Menu.Type == MENU_TYPES.FILMARK)
                {
                    bool themeIsSelected = Menu.Themes.Any(f => f.IsSelected);
                    if (!themeIsSelected)
                        Menu.Themes.First().IsSelected = true;
                }
                var foreground = Menu.Pallets.FirstOrDefault(f => f.IsSelected)?.Foreground ?? "";
                var color = Menu.Pallets.FirstOrDefault(f => f.IsSelected)?.Background ?? "";
                var background = Menu.Themes.FirstOrDefault(f => f.IsSelected)?.Print ?? "";

                string localApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string printFolderPath = Path.Combine(localApplicationDataPath, "RalveRel", "Print");
                if (!Directory.Exists(printFolderPath))
                    Directory.CreateDirectory(printFolderPath);
                // Two fresh paths are made: the layout path handed to ImageHandler, which Print
                // also uses for its own JPEG save, and the shifted path where Print writes the
                // file for the printer.
                OrginalPrintImagePath = Path.Combine(printFolderPath, $"{Guid.NewGuid()}.jpg");
                ShiftedPrintImagePath = Path.Combine(printFolderPath, $"{Guid.NewGuid()}.jpg");

                var request = new ImageProcessRequest
                {
                    Foreground = foreground,
                    Color = color,
                    Background = background,
                    Captureds = Captureds.ToList(),
                    Stickers = Menu.Stickers.Where(f => f.IsSelected).Select(f => f.Sticker).ToList(),
                    FilePath = OrginalPrintImagePath,
                    IsPreview = false
                };
                ImageProcessResponse response = new ImageProcessResponse();
                switch (Menu.Type)
                {
                    case MENU_TYPES.PHOTOROLL: response = ImageHandler.Photoroll(request); break;
                    case MENU_TYPES.POLACARD: response = ImageHandler.Polacard(request); break;
                    case MENU_TYPES.FILMARK: response = ImageHandler.Filmark(request); break;
                    case MENU_TYPES.CINEDATE: response = ImageHandler.Cinedate(request); break;
                    case MENU_TYPES.RETROFILM: response = ImageHandler.Retrofilm(request); break;
                    case MENU_TYPES.LOVECARD: response = ImageHandler.Lovecard(request); break;
                    case MENU_TYPES.POSTCARD: response = ImageHandler.Postcard(request); break;
                    case MENU_TYPES.BOOKMARK: response = ImageHandler.Bookmark(request); break;
                }
                if (response.Success)
                {
                    // The response's QR image becomes a frozen BitmapImage for PrintQR, built the
                    // same way as the preview image.
                    using (var memory = new MemoryStream())
                    {
                        response.QR.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        memory.Position = 0;
                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = memory;
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                        PrintQR = bitmapImage;
                    }
                    // OrginalPrintImage is a separate copy of response.Image; Print reads it for
                    // the save, the margins and the canvas size.
                    OrginalPrintImage = new System.Drawing.Bitmap(response.Image);
                    using (var memory = new MemoryStream())
                    {
                        response.Image.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        memory.Position = 0;
                        var bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = memory;
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        bitmapImage.Freeze();
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in GeneratePrint: " + e.Message);
            }
        }
        /// <summary>
        /// Rebuilds the full-size layout, saves it and makes a margin-shifted copy for the printer.
        /// It then checks the printer, closes the camera session and prints. On success it starts
        /// the upload, shows the printing popup and ends the session.
        /// </summary>
        [LogAspect]
        public void Print()
        {
            try
            {
                Player.Play(SOUND_TYPE.PRINT);
                GeneratePrint();
                // A null layout means GeneratePrint failed: nothing is printed, no popup is shown,
                // and the camera page stays as it is.
                if (OrginalPrintImage != null)
                {
                    // This save creates the file that UploadImageAsync reads later.
                    OrginalPrintImage.Save(OrginalPrintImagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    var marginx = Device.Printer.MarginX;
                    var marginy = Device.Printer.MarginY;
                    // The canvas is the layout plus the printer margins. A 1200×1800 layout with
                    // MarginX 20 and MarginY 10 gives a 1220×1810 white canvas. DNP draws the
                    // layout at (20, 10); KODAK draws it at (20, 0), leaving the extra 10 rows
                    // white at the bottom.
                    using (var resizedImage = new System.Drawing.Bitmap(OrginalPrintImage.Width + marginx, OrginalPrintImage.Height + marginy))
                    {
                        // Only the resolution metadata changes to 300 dpi; the pixel size stays as
                        // computed above.
                        resizedImage.SetResolution(300f, 300f);
                        using (var graphics = System.Drawing.Graphics.FromImage(resizedImage))
                        {
                            graphics.Clear(System.Drawing.Color.White);
                            switch (Device.Printer.Type)
                            {
                                case PRINTER_TYPES.DNP:
                                    graphics.DrawImage(OrginalPrintImage, new System.Drawing.Rectangle(marginx, marginy, OrginalPrintImage.Width, OrginalPrintImage.Height));
                                    break;
                                case PRINTER_TYPES.KODAK:
                                    graphics.DrawImage(OrginalPrintImage, new System.Drawing.Rectangle(marginx, 0, OrginalPrintImage.Width, OrginalPrintImage.Height));
                                    break;
                            }
                        }
                        // The codec list is searched by FormatID for JPEG, and the last match
                        // wins. When one is found the image is saved at quality 100; otherwise the
                        // plain JPEG save below is used.
                        System.Drawing.Imaging.ImageCodecInfo jpegEncoderInfo = null;
                        var encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders();
                        foreach (var encoder in encoders)
                        {
                            if (encoder.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                                jpegEncoderInfo = encoder;
                        }
                        if (jpegEncoderInfo != null)
                        {
                            Encoder myEncoder = Encoder.Quality;
                            var myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                            var myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(myEncoder, 100L);
                            myEncoderParameters.Param[0] = myEncoderParameter;
                            // KODAK output is rotated 90° clockwise after drawing, so the width
                            // and height swap: the 1220×1810 canvas becomes 1810×1220.
                            if (Device.Printer.Type == PRINTER_TYPES.KODAK)
                                resizedImage.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                            resizedImage.Save(ShiftedPrintImagePath, jpegEncoderInfo, myEncoderParameters);
                        }
                        else
                        {
                            if (Device.Printer.Type == PRINTER_TYPES.KODAK)
                                resizedImage.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                            resizedImage.Save(ShiftedPrintImagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                    // Crop and copies per menu type: POLACARD and POSTCARD are not cropped, the
                    // strip types are cropped, and CINEDATE prints two copies uncropped. Types not
                    // listed keep one uncropped copy.
                    bool crop = false;
                    int copies = 1;
                    switch (Menu.Type)
                    {
                        case MENU_TYPES.POLACARD:
                        case MENU_TYPES.POSTCARD:
                            crop = false;
                            break;
                        case MENU_TYPES.PHOTOROLL:
                        case MENU_TYPES.FILMARK:
                        case MENU_TYPES.RETROFILM:
                        case MENU_TYPES.LOVECARD:
                        case MENU_TYPES.BOOKMARK:
                            crop = true;
                            break;
                        case MENU_TYPES.CINEDATE:
                            copies = 2;
                            crop = false;
                            break;
                    }
                    switch (Device.Printer.Type)
                    {
                        case PRINTER_TYPES.DNP:
                            // Checking the printer first stores the reported count on Device and
                            // sends it to DeviceHandler before anything is printed. The camera
                            // session, lights included, is then closed before the print call.
                            var dnpCheckInfo = DnpHandler.Check();
                            if (dnpCheckInfo.Success)
                            {
                                Device.RemainPaper = dnpCheckInfo.Count;
                                DeviceHandler.UpdatePaper(Device, dnpCheckInfo.Count);
                                LiveViewVisiable = Visibility.Hidden;
                                CloseSession();
                                var dnpInfo = DnpHandler.Print(ShiftedPrintImagePath, copies, crop);
                                if (dnpInfo.Success)
                                {
                                    BlurRadius = 10;
                                    IsRemainTimeEnable = false;
                                    // The upload is started without await, so the printing popup
                                    // opens while the upload runs, and upload errors are only
                                    // logged. If the print call itself reports failure, no popup
                                    // or navigation follows, and the camera session is already
                                    // closed.
                                    UploadImageAsync();
                                    var popup = new PrinterPopup();
                                    popup.ShowDialog();
                                    BlurRadius = 0;
                                    IsRemainTimeEnable = true;
                                    NextCameraPage();
                                }
                            }
                            else
                            {
                                // When the printer check fails, ErrorPopup shows the printer's
                                // message and the customer stays on the camera page with the
                                // session still open.
                                BlurRadius = 10;
                                IsRemainTimeEnable = false;
                                LogHandler.Log("Dnp Printer Hata: " + dnpCheckInfo.Message, true);
                                var popup = new ErrorPopup(dnpCheckInfo.Message, 60);
                                popup.ShowDialog();
                                BlurRadius = 0;
                                IsRemainTimeEnable = true;
                            }
                            break;
                        // Follows the same check, close, print, popup and navigation sequence as
                        // the DNP branch.
                        case PRINTER_TYPES.KODAK:
                            var kodakCheckInfo = KodakHandler.Check();
                            if (kodakCheckInfo.Success)
                            {
                                Device.RemainPaper = kodakCheckInfo.Count;
                                DeviceHandler.UpdatePaper(Device, kodakCheckInfo.Count);
                                LiveViewVisiable = Visibility.Hidden;
                                CloseSession();
                                var kodakInfo = KodakHandler.Print(ShiftedPrintImagePath, copies, crop);
                                if (kodakInfo.Success)
                                {
                                    BlurRadius = 10;
                                    IsRemainTimeEnable = false;
                                    UploadImageAsync();
                                    var popup = new PrinterPopup();
                                    popup.ShowDialog();
                                    BlurRadius = 0;
                                    IsRemainTimeEnable = true;
                                    NextCameraPage();
                                }
                            }
                            else
                            {
                                BlurRadius = 10;
                                IsRemainTimeEnable = false;
                                LogHandler.Log("Kodak Printer Hata: " + kodakCheckInfo.Message, true);
                                var popup = new ErrorPopup(kodakCheckInfo.Message, 60);
                                popup.ShowDialog();
                                BlurRadius = 0;
                                IsRemainTimeEnable = true;
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred during the print process: " + e.Message);
            }
        }
        /// <summary>
        /// Uploads the saved print as base64 in a JSON body, named by the file's GUID without its
        /// extension, to the UploadUrl from appSettings. A read failure is logged and ends the
        /// upload. A non-success status logs the status code and body, and no result reaches the
        /// caller.
        /// </summary>
        [LogAspect]
        public async Task UploadImageAsync()
        {
            byte[] imageArray;
            string base64Image;
            try
            {
                imageArray = File.ReadAllBytes(OrginalPrintImagePath);
                base64Image = Convert.ToBase64String(imageArray);
                // Dropping the byte array reference leaves only the base64 string alive during the
                // upload.
                imageArray = null;
            }
            catch (Exception e)
            {
                LogHandler.Log("Error: Failed to read the image file. Details: " + e.Message);
                return;
            }
            try
            {
                using (var client = new HttpClient())
                {
                    // AppSettings returns null for a missing key. PostAsync on an HttpClient
                    // without a BaseAddress then throws InvalidOperationException, which the catch
                    // below logs.
                    var apiEndpoint = ConfigurationManager.AppSettings["UploadUrl"];
                    var requestModel = new QRRequestModel
                    {
                        Base64Image = base64Image,
                        FileName = Path.GetFileNameWithoutExtension(OrginalPrintImagePath)
                    };

                    var jsonRequest = JsonConvert.SerializeObject(requestModel);
                    var content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(apiEndpoint, content);

                    if (!response.IsSuccessStatusCode)
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        LogHandler.Log($"Error: API request failed. Code: {response.StatusCode}, Content: {responseContent}");
                    }
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("Error: An error occurred during the API request. Details: " + e.Message);
            }
        }
        #endregion Printer

        #region Etc.
        /// <summary>
        /// Resets per-session state; the CurrentPage setter runs it whenever the menu page is
        /// shown. Source, Device.Language, PosEndOfDay and OrginalPrintImage are not reset here;
        /// GeneratePrint clears OrginalPrintImage at its own start.
        /// </summary>
        [LogAspect]
        public void ClearCache()
        {
            try
            {
                CurrentFrame = 0;
                Menu = null;
                Barcode = null;
                Paper = null;
                Payment = null;
                // Setting Destination and Document to null runs their setters; with no destination
                // left, neither setter's branches apply, and the cursor lines below set the final
                // guide state.
                Destination = null;
                Document = null;
                PaparaPaymentId = string.Empty;
                CaptureButtonEnable = true;
                Paid = 0;
                Remain = 1000;
                Discount = 0;
                Preview = null;
                PrintQR = null;
                PreviewPrintImage = null;
                PreviewPrintImagePath = string.Empty;
                LiveViewInfoText = "Fotoğraf çek";
                PalleteVisiable = Visibility.Visible;
                ThemeVisiable = Visibility.Collapsed;
                StickerVisiable = Visibility.Collapsed;
                PalleteThickness = new Thickness(0, -10, 0, 0);
                ThemeThickness = new Thickness(0, 0, 0, 0);
                StickerThickness = new Thickness(0, 0, 0, 0);
                PalleteUnderlineColor = "#F580C8";
                ThemeUnderlineColor = "#252627";
                StickerUnderlineColor = "#252627";
                BioContinueVisiable = Visibility.Hidden;
                BioMouseCursor1 = Visibility.Hidden;
                BioMouseCursor2 = Visibility.Hidden;
                LiveView = null;
                LiveViewVisiable = Visibility.Visible;
                PrintVisiable = Visibility.Hidden;
                // Menu is already null by this point, so selections are cleared through
                // Device.Menus, for every menu of the device and not only the one used in this
                // session.
                foreach (var menu in Device.Menus)
                {
                    foreach (var pallete in menu.Pallets)
                        pallete.IsSelected = false;
                    foreach (var theme in menu.Themes)
                        theme.IsSelected = false;
                    foreach (var sticker in menu.Stickers)
                        sticker.IsSelected = false;
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occured in ClearCache: " + e.Message);
            }
        }
        /// <summary>
        /// The session countdown, run once a second by MainPage's timer. While IsRemainTimeEnable
        /// is on it lowers RemainTime; at 15 seconds left RemainTimePopup asks the customer to
        /// stay (the countdown pauses while it is open), and at 0 the devices are stopped and the
        /// kiosk returns to the menu, as the service panel's menu button does.
        /// </summary>
        public void RemainTimeTick()
        {
            try
            {
                // When the countdown is paused by a popup or the menu page, the tick does nothing,
                // so RemainTime holds its value.
                if (!IsRemainTimeEnable)
                    return;
                RemainTime--;
                // The popup opens only on the tick that reaches exactly 15. OpenRemainTimePopup
                // blocks in ShowDialog, so this tick does not return until the popup closes, and
                // the countdown then continues from 15.
                if (RemainTime == 15)
                    OpenRemainTimePopup();
                else if (RemainTime <= 0)
                {
                    // StopDevices stops the validator, the terminal and the camera whatever the
                    // payment type, and its StopPos step blocks about three seconds before
                    // ReturnToMenu runs.
                    StopDevices();
                    ReturnToMenu();
                }
            }
            catch (Exception e)
            {
                LogHandler.Log("An error occurred in RemainTimeTick: " + e.Message);
            }
        }
        /// <summary>
        /// Modal, like the other popups: blur on and the countdown paused while it is open.
        /// </summary>
        [LogAspect]
        private void OpenRemainTimePopup()
        {
            BlurRadius = 10;
            IsRemainTimeEnable = false;
            var popup = new RemainTimePopup();
            popup.ShowDialog();
            BlurRadius = 0;
            IsRemainTimeEnable = true;
        }
        /// <summary>
        /// Makes the menu the only page, which ends the session through the CurrentPage setter.
        /// </summary>
        [LogAspect]
        private void ReturnToMenu()
        {
            Navigations.Clear();
            Navigations.Push(new MenuPage());
            CurrentPage = Navigations.Peek();
        }
        /// <summary>
        /// Stops every device in a fixed order: validator, then card terminal, then camera and
        /// lights. Each step has its own catch, so one failing stop does not skip the others.
        /// </summary>
        [LogAspect]
        public void StopDevices()
        {
            try
            {
                StopValidator();
                StopPos();
                CloseSession();
            }
            catch (Exception e)
            {
                LogHandler.Log(e.Message);
            }
        }
        #endregion Etc.
        #endregion Methods
    }
}
