/*
 * Tests MainViewModel rules against the run's databases and device handlers without opening a
 * window. The constructor empties the databases and resets the shared singleton to kiosk 7. That
 * kiosk has an Arduino light, a discounted Photoroll menu with one paper at 150 and a Passphoto
 * menu, so each test starts from the same state. The card-terminal tests attach the view model's
 * handlers through WithTerminal and drive the terminal with HuginHandler.Connect. The other tests
 * call view-model methods and commands directly and read back the rows written to the local
 * database.
 */
using System;
using System.Linq;
using System.Windows;
using Dapper;
using EFCore_LocalDB;
using Manager.ArduinoHandlers;
using Manager.CameraHandlers;
using Manager.HuginHandlers;
using Manager.RaspberryHandlers;
using Manager.ValidatorHandlers;
using RalveRel.Enums;
using RalveRel.Models;
using RalveRel.ViewModel;
using Xunit;

namespace RalveRel.Tests
{
    /// <summary>
    /// View-model rules that create no window or page, on the stand-ins.
    /// </summary>
    public class ViewModelTests
    {
        /// <summary>
        /// The singleton that the handlers also use; the tests change it in place rather than
        /// making their own.
        /// </summary>
        private readonly MainViewModel vm = MainViewModel.Instance;

        public ViewModelTests()
        {
            Db.Clear();
            vm.Device = new DeviceModel
            {
                Id = 7,
                Camera = new CameraModel(),
                Light = new LightModel { Type = LIGHT_TYPES.ARDUINO, FrontPin = 3, TopPin = 6, BackPin = 5, InitPin = 9, OpenFrontPwm = 100, OpenTopPwm = 10, OpenBackPwm = 50, OpenInitPwm = 80, CloseInitPwm = 20 },
                Menus =
                {
                    new MenuModel { Name = "Photoroll", Type = MENU_TYPES.PHOTOROLL, Discount = true, Papers = { new PaperModel { Count = 2, Price = 150 } } },
                    new MenuModel { Name = "Passphoto", Type = MENU_TYPES.PASSPHOTO, Papers = { new PaperModel { Count = 4, Price = 250 } } }
                }
            };
            vm.Menu = vm.Device.Menus[0];
            vm.Paper = vm.Menu.Papers[0];
            // The payment totals are reset because the singleton keeps them from the previous
            // test.
            vm.Paid = 0;
            vm.Discount = 0;
        }

        /// <summary>
        /// Reads the table's only row. Returns null when the table is empty and throws if more than
        /// one row was written.
        /// </summary>
        private static T LocalRow<T>(string table)
        {
            using (var local = Db.Local())
                return local.Query<T>("SELECT * FROM " + table).SingleOrDefault();
        }

        [Fact]
        public void SelectMenuTakesOnlyTheCarouselsCurrentMenuAndRecordsItsUse()
        {
            vm.Menu = null;
            vm.Carousel = vm.Device.Menus[0];

            // Passphoto is not the carousel's current menu, so the call is ignored and no usage
            // row is written.
            vm.SelectMenu(vm.Device.Menus[1]);
            Assert.Null(vm.Menu);
            Assert.Null(LocalRow<TB_LOG_MENU_USAGE>("TB_LOG_MENU_USAGE"));

            // Selecting the carousel's current menu sets it, picks its first paper and logs one
            // usage row with the device Id and menu name.
            vm.SelectMenu(vm.Device.Menus[0]);
            Assert.Same(vm.Device.Menus[0], vm.Menu);
            Assert.Same(vm.Menu.Papers[0], vm.Paper);
            // Photoroll has Discount set, which makes the discount control visible.
            Assert.Equal(Visibility.Visible, vm.DiscountVisiable);
            Assert.Equal((7, "Photoroll"), (LocalRow<TB_LOG_MENU_USAGE>("TB_LOG_MENU_USAGE").DeviceId, LocalRow<TB_LOG_MENU_USAGE>("TB_LOG_MENU_USAGE").Menu));
        }

        [Fact]
        public void TheLanguageChoiceOpensAndAPickSetsTheLanguageAndClosesIt()
        {
            var english = new LanguageModel { LanguageCode = "EN" };
            vm.LanguageVisiable = Visibility.Hidden;

            vm.OpenLanguagePopupCommand.Execute(null);
            Assert.Equal(Visibility.Visible, vm.LanguageVisiable);

            vm.SelectLanguageCommand.Execute(english);
            Assert.Same(english, vm.Device.Language);
            Assert.Equal(Visibility.Hidden, vm.LanguageVisiable);
        }

        [Fact]
        public void TheCountdownRunsOnlyWhileItIsOnAndAtZeroStopsTheDevices()
        {
            // While the countdown is off, a tick leaves the time unchanged.
            vm.IsRemainTimeEnable = false;
            vm.RemainTime = 30;
            vm.RemainTimeTick();
            Assert.Equal(30, vm.RemainTime);

            vm.IsRemainTimeEnable = true;
            vm.RemainTimeTick();
            Assert.Equal(29, vm.RemainTime);

            // Both devices are connected first, so the tick that reaches zero has something to
            // close.
            HuginHandler.Connect();
            CanonCameraHandler.Instance.Connect();
            vm.RemainTime = 1;
            vm.RemainTimeTick();
            Assert.Equal(0, vm.RemainTime);
            Assert.False(HuginHandler.IsConnected);
            Assert.False(CanonCameraHandler.Instance.MainCamera.SessionOpen);
        }

        [Fact]
        public void EachNoteIsRecordedAndLowersWhatRemainsDownToZero()
        {
            // Stacked notes reach OnStacked only while this handler is attached.
            ValidatorHandler.Init();
            ValidatorHandler.Validator.Stacked += vm.OnStacked;
            vm.Discount = 20;

            ValidatorHandler.Validator.Stack(50);
            // Remain is the price less the discount less the amount paid: 150 - 20 - 50 = 80.
            Assert.Equal((50.0, 80.0), (vm.Paid, vm.Remain));

            ValidatorHandler.Validator.Stack(100);
            // 150 - 20 - 150 would be -20, but Remain stops at 0.
            Assert.Equal((150.0, 0.0), (vm.Paid, vm.Remain));
            // Each note gets its own cash row, in the order the notes were inserted.
            using (var local = Db.Local())
                Assert.Equal(new[] { 50, 100 }, local.Query<int>("SELECT Price FROM TB_LOG_ACCOUNTING_CASH ORDER BY Id"));
        }

        /// <summary>
        /// Joins the card terminal's events to the view model as InitializePopup does.
        /// </summary>
        private void WithTerminal(Action test)
        {
            // The handlers are removed in finally, so the static events gain no duplicates and one
            // test's handlers never fire in another test.
            HuginHandler.Connected += vm.Connected;
            HuginHandler.PaymentHandler += vm.PaymentHandler;
            HuginHandler.EndOfDayCompleted += vm.EndOfDayCompleted;
            try
            {
                test();
            }
            finally
            {
                HuginHandler.Connected -= vm.Connected;
                HuginHandler.PaymentHandler -= vm.PaymentHandler;
                HuginHandler.EndOfDayCompleted -= vm.EndOfDayCompleted;
            }
        }

        [Fact]
        public void TheFirstConnectionClosesTheDayAndTheNextAsksForThePriceLessTheDiscount()
        {
            WithTerminal(() =>
            {
                vm.PosEndOfDay = false;
                vm.Discount = 15;

                // With PosEndOfDay false, the first connection runs the end of day, sets the flag
                // and leaves the terminal disconnected.
                HuginHandler.Connect();
                Assert.True(vm.PosEndOfDay);
                Assert.False(HuginHandler.IsConnected);

                HuginHandler.Connect();
                // The second connection asks for the paper price less the discount: 150 - 15 =
                // 135.
                Assert.Equal(135, HuginHandler.RequestedAmount);
            });
        }

        [Fact]
        public void ADeclinedCardResetsThePaymentAndTheCode()
        {
            WithTerminal(() =>
            {
                vm.PosEndOfDay = true;
                vm.Paid = 10;
                vm.Discount = 15;
                vm.Payment = new PaymentModel { Type = PAYMENT_TYPES.POS };
                vm.Barcode = new BarcodeModel { Id = 5, Barcode = "YAZ" };

                // No successful result is set beforehand, and the test treats the outcome as a
                // decline.
                HuginHandler.Connect();

                // A decline zeroes Paid and Discount, so Remain returns to the full 150. It also
                // clears the chosen payment and barcode, and writes no card row.
                Assert.Equal((0.0, 150.0, 0.0), (vm.Paid, vm.Remain, vm.Discount));
                Assert.Null(vm.Barcode);
                Assert.Null(vm.Payment);
                Assert.Null(LocalRow<TB_LOG_ACCOUNTING_CARD>("TB_LOG_ACCOUNTING_CARD"));
            });
        }

        [Fact]
        public void AnAcceptedCardIsRecordedWithWhatWasCharged()
        {
            WithTerminal(() =>
            {
                vm.PosEndOfDay = true;
                vm.Discount = 15;
                // Sets the result that the next payment request will return.
                HuginHandler.SetNextPaymentResult(new HuginPaymentResult { IsSuccess = true, Card = "4543****1234", TerminalId = "T1", BatchNo = "B1", AuthorizationCode = "A1", ReferanceNo = "R1", PaymentType = "SALE" });

                HuginHandler.Connect();

                TB_LOG_ACCOUNTING_CARD card = LocalRow<TB_LOG_ACCOUNTING_CARD>("TB_LOG_ACCOUNTING_CARD");
                // The recorded price is the amount charged after the discount: 150 - 15 = 135.
                Assert.Equal((135, "Photoroll", "4543****1234", "T1", "A1", "R1"), (card.Price, card.Menu, card.Card, card.Terminal, card.Authorization, card.Referance));
            });
        }

        [Fact]
        public void TheArduinoGetsTheLevelsAsPercentagesOf255AndTheRaspberryAsGiven()
        {
            // The handlers record each (pin, value) pair they send; the lists are cleared so only
            // this test's calls are compared.
            ArduinoHandler.Sent.Clear();
            RaspberryHandler.Sent.Clear();

            vm.OpenLight();
            vm.CloseLight();
            vm.Device.Light.Type = LIGHT_TYPES.RASPI;
            vm.OpenLight();
            vm.CloseLight();

            // Arduino values are the percentages scaled to 255 and rounded down: 100 gives 255, 10
            // gives 25 from 25.5, 50 gives 127 and 80 gives 204. Closing sends 0 on each pin
            // except init, where 20 gives 51. The order is front, top, back, init.
            Assert.Equal(new[] { (3, 255), (6, 25), (5, 127), (9, 204), (3, 0), (6, 0), (5, 0), (9, 51) }, ArduinoHandler.Sent.Select(t => (t.Item1, t.Item2)));
            // The Raspberry gets the configured percentages unchanged.
            Assert.Equal(new[] { (3, 100), (6, 10), (5, 50), (9, 80), (3, 0), (6, 0), (5, 0), (9, 20) }, RaspberryHandler.Sent.Select(t => (t.Item1, t.Item2)));
        }

        [Theory]
        [InlineData("BIO", "bio-tr")]
        [InlineData("SCH28", "bio-sch")]
        [InlineData("SCH", "bio-sch")]
        [InlineData("NIST", "bio-nist")]
        [InlineData("IR", "bio-nist")]
        [InlineData("CA", "bio-tr")]
        public void TheBiometricChoicesMoveTheCursorsAndPickTheGuideOfTheDestination(string decupe, string guide)
        {
            // Cleared first so that leftovers from other tests do not affect which cursor is
            // shown.
            vm.Destination = null;
            vm.Document = null;
            vm.Source = new CountryModel { CountryCode = "TR" };

            // Choosing a destination moves the cursor from the first choice to the second.
            vm.Destination = new CountryModel { CountryCode = "XX", DecupeCode = decupe };
            Assert.Equal((Visibility.Hidden, Visibility.Visible), (vm.BioMouseCursor1, vm.BioMouseCursor2));

            vm.Document = new DocumentModel { Document = "Vize" };
            // Guides by decupe code: BIO and unknown codes such as CA give bio-tr, SCH and SCH28
            // give bio-sch, and NIST and IR give bio-nist.
            Assert.Equal($"/Resources/Images/General/{guide}.png", vm.BioPng);
            Assert.Equal((Visibility.Hidden, Visibility.Hidden, Visibility.Visible), (vm.BioMouseCursor1, vm.BioMouseCursor2, vm.BioMouseCursor3));
            Assert.Equal(Visibility.Visible, vm.BioContinueVisiable);
        }

        [Theory]
        [InlineData(MENU_TYPES.PHOTOROLL, 3)]
        [InlineData(MENU_TYPES.POLACARD, 2)]
        [InlineData(MENU_TYPES.FILMARK, 2)]
        [InlineData(MENU_TYPES.CINEDATE, 3)]
        [InlineData(MENU_TYPES.RETROFILM, 3)]
        [InlineData(MENU_TYPES.LOVECARD, 3)]
        [InlineData(MENU_TYPES.POSTCARD, 4)]
        [InlineData(MENU_TYPES.BOOKMARK, 2)]
        public void SelectStickerStopsAtTheMenusLimitAndATapDeselects(MENU_TYPES type, int limit)
        {
            // All stickers share one image file; the ?i suffix keeps the five paths distinct.
            string sticker = Work.Image("sticker.png", System.Drawing.Color.Blue, 190, 190);
            vm.Menu = new MenuModel
            {
                Type = type,
                Themes = { new ThemeModel { Preview = sticker, Print = sticker } },
                Stickers = Enumerable.Range(0, 5).Select(i => new StickerModel { Sticker = sticker + "?" + i }).ToList()
            };
            foreach (StickerModel s in vm.Menu.Stickers)
                vm.SelectStickerCommand.Execute(s);
            Assert.Equal(limit, vm.Menu.Stickers.Count(s => s.IsSelected));
            // Five stickers are offered, one more than the largest limit, so the sticker at index
            // limit is always the first one refused.
            Assert.False(vm.Menu.Stickers[limit].IsSelected);

            // Tapping a selected sticker deselects it and frees one place.
            vm.SelectStickerCommand.Execute(vm.Menu.Stickers[0]);
            Assert.False(vm.Menu.Stickers[0].IsSelected);
            Assert.Equal(limit - 1, vm.Menu.Stickers.Count(s => s.IsSelected));
        }
    }
}
