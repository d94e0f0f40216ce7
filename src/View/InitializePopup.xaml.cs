/*
 * Runs the kiosk's startup device setup when this window loads, then opens MainPage and closes
 * itself. The work runs on a worker thread in a fixed order: template, cash validator, POS
 * terminal, light, printer and camera session. Each step after the template has its own try/catch,
 * so a failure there is logged and the later steps still run. An exception from the template step
 * reaches only the outer catch and skips every later step. Changes to MainViewModel state are sent
 * back to the UI thread through Dispatcher.Invoke.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using RalveRel.Handlers;
using RalveRel.ViewModel;
using RalveRel.Models;
using Manager.ArduinoHandlers;
using Manager.KodakHandlers;
using Manager.DnpHandlers;
using Manager.HuginHandlers;
using Manager.ValidatorHandlers;
using System.Linq;
using RalveRel.Enums;

namespace RalveRel.View
{
    public partial class InitializePopup : Window
    {
        public InitializePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Window_Loaded event
        /// </summary>
        [LogAspect]
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The blocking device calls run on a pool thread so the popup stays responsive; after
            // the await, execution returns to the UI thread to open MainPage.
            await Task.Run(() =>
            {
                try
                {
                    // Template Initialize
                    LogHandler.Log("Template initialization started.", false);
                    // This call is not inside its own try, so an exception here jumps to the outer
                    // catch and skips every later step.
                    TemplateHandler.InitializeDevice(MainViewModel.Instance.Device);
                    LogHandler.Log("Template initialization completed.", false);

                    // Validator Initialize
                    LogHandler.Log("Validator initialization started.", false);
                    // The validator is set up only if at least one payment in any menu is of type
                    // CASH.
                    bool validatorHasCash = MainViewModel.Instance.Device.Menus.Any(m => m.Payments.Any(p => p.Type == PAYMENT_TYPES.CASH));
                    if (validatorHasCash)
                    {
                        try
                        {
                            ValidatorHandler.Init();
                            // The Stacked handler is attached right after Init and before Search.
                            ValidatorHandler.Validator.Stacked += MainViewModel.Instance.OnStacked;
                            ValidatorResult validatorResult = ValidatorHandler.Search();
                            if (!validatorResult.Success)
                                LogHandler.Log("Validator Error: " + validatorResult.Message, true);
                            else
                                LogHandler.Log("Validator initialization completed successfully.", false);
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Log("Validator initialization failed: " + ex.Message, true);
                        }
                    }

                    // POS Initialize
                    LogHandler.Log("POS initialization started.", false);
                    // The POS terminal is set up only if at least one payment in any menu is of
                    // type POS.
                    bool hasPOS = MainViewModel.Instance.Device.Menus.Any(m => m.Payments.Any(p => p.Type == PAYMENT_TYPES.POS));
                    if (hasPOS)
                    {
                        try
                        {
                            HuginHandler.Init();
                            // All four handlers are subscribed before Connect, so events raised
                            // once connecting starts reach the view model.
                            HuginHandler.Connected += MainViewModel.Instance.Connected;
                            HuginHandler.PaymentHandler += MainViewModel.Instance.PaymentHandler;
                            HuginHandler.ExceptionHandler += MainViewModel.Instance.ExceptionHandler;
                            HuginHandler.EndOfDayCompleted += MainViewModel.Instance.EndOfDayCompleted;
                            HuginHandler.Connect();
                            LogHandler.Log("POS initialization completed successfully.", false);
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Log("POS initialization failed: " + ex.Message, true);
                        }
                    }

                    // Light Initialize
                    LogHandler.Log("Light initialization started.", false);
                    LightModel light = MainViewModel.Instance.Device.Light;
                    try
                    {
                        if (light.Type == LIGHT_TYPES.ARDUINO)
                        {
                            // The hex is loaded only after Search succeeds, and the light is
                            // flashed only after the hex loads; each failure logs its message and
                            // stops this branch.
                            ArduinoResult ard = ArduinoHandler.Search();
                            if (ard.Success)
                            {
                                ArduinoResult hex = ArduinoHandler.LoadHex();
                                if (hex.Success)
                                {
                                    // This blocks the worker thread, not the UI, for 3 seconds
                                    // before the first flash.
                                    Task.Delay(3000).Wait();
                                    Dispatcher.Invoke(() => MainViewModel.Instance.FlashLight());
                                    LogHandler.Log("Arduino light initialized successfully.", false);
                                }
                                else LogHandler.Log("Arduino Hex Error: " + hex.Message, true);
                            }
                            else LogHandler.Log("Arduino Port Error: " + ard.Message, true);
                        }

                        // This is a separate check rather than an else. A light type that is
                        // neither ARDUINO nor RASPI does nothing beyond the "started" log.
                        if (light.Type == LIGHT_TYPES.RASPI)
                        {
                            Dispatcher.Invoke(() => MainViewModel.Instance.FlashLight());
                            LogHandler.Log("Raspberry Pi light initialized successfully.", false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.Log("Light initialization failed: " + ex.Message, true);
                    }

                    // Printer Initialize
                    LogHandler.Log("Printer initialization started.", false);
                    PrinterModel printer = MainViewModel.Instance.Device.Printer;
                    try
                    {
                        // Only KODAK and DNP are handled. Any other printer type leaves
                        // RemainPaper unchanged and logs nothing further.
                        switch (printer.Type)
                        {
                            case PRINTER_TYPES.KODAK:
                                KodakResult kodakResult = KodakHandler.Check();
                                if (!kodakResult.Success) LogHandler.Log("Kodak Error: " + kodakResult.Message, true);
                                else
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        // The reported paper count goes both into the bound view
                                        // model property and through DeviceHandler.UpdatePaper.
                                        // Both run on the UI thread.
                                        MainViewModel.Instance.Device.RemainPaper = kodakResult.Count;
                                        DeviceHandler.UpdatePaper(MainViewModel.Instance.Device, kodakResult.Count);
                                    });
                                    LogHandler.Log("Kodak printer initialized successfully.", false);
                                }
                                break;

                            case PRINTER_TYPES.DNP:
                                DnpResult dnpResult = DnpHandler.Check();
                                if (!dnpResult.Success) LogHandler.Log("DNP Error: " + dnpResult.Message, true);
                                else
                                {
                                    Dispatcher.Invoke(() =>
                                    {
                                        MainViewModel.Instance.Device.RemainPaper = dnpResult.Count;
                                        DeviceHandler.UpdatePaper(MainViewModel.Instance.Device, dnpResult.Count);
                                    });
                                    LogHandler.Log("DNP printer initialized successfully.", false);
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.Log("Printer initialization failed: " + ex.Message, true);
                    }

                    // Camera Session Initialize
                    LogHandler.Log("Camera session initialization started.", false);
                    try
                    {
                        // OpenSession runs on the worker thread. If it returns false, nothing is
                        // logged and Settings is not applied.
                        bool sessionOpened = MainViewModel.Instance.OpenSession();
                        if (sessionOpened)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                // Settings is applied while the session is open, and then the
                                // session is closed again, both in one UI-thread call.
                                MainViewModel.Instance.Settings();
                                MainViewModel.Instance.CloseSession();
                            });
                            LogHandler.Log("Camera session initialized successfully.", false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.Log("Camera session initialization failed: " + ex.Message, true);
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Log("Unexpected error during initialization: " + ex.Message, true);
                }
            });

            // Start main
            MainPage main = new MainPage();
            // MainPage is shown even if any device step failed, because every exception is caught
            // inside the task.
            main.Show();

            Close();
        }
    }
}
