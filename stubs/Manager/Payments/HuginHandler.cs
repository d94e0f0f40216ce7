// Stand-in for the kiosk's hardware library (Manager), Hugin card terminal: a device. Connect and
// EndOfDay answer at once through their events; every payment is declined unless a test's own call
// to SetNextPaymentResult sets the next result.
using System;

namespace Manager.HuginHandlers
{
    public class HuginPaymentResult
    {
        public bool IsSuccess { get; set; }
        public string PayResult { get; set; }
        public string Card { get; set; }
        public string TerminalId { get; set; }
        public string BatchNo { get; set; }
        public string StanNo { get; set; }
        public string AuthorizationCode { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string ReferanceNo { get; set; }
        public string MerchantId { get; set; }
        public string AcquirerId { get; set; }
        public string PaymentType { get; set; }
    }

    public class ExceptionModel
    {
        public Exception Exception { get; set; }
    }

    public static class HuginHandler
    {
        private static HuginPaymentResult nextResult;

        public static event EventHandler Connected;
        public static event EventHandler EndOfDayCompleted;
        public static event EventHandler<HuginPaymentResult> PaymentHandler;
#pragma warning disable CS0067 // The stand-in raises no terminal exception.
        public static event EventHandler<ExceptionModel> ExceptionHandler;
#pragma warning restore CS0067

        public static bool IsConnected { get; private set; }

        /// <summary>
        /// The amount of the last payment asked for.
        /// </summary>
        public static double RequestedAmount { get; private set; }

        public static void Init() => IsConnected = false;

        public static void Connect()
        {
            IsConnected = true;
            Connected?.Invoke(null, EventArgs.Empty);
        }

        public static void Disconnect() => IsConnected = false;

        public static void EndOfDay() => EndOfDayCompleted?.Invoke(null, EventArgs.Empty);

        public static void Cancel()
        {
        }

        /// <summary>
        /// Sets the terminal's answer to the next payment. Only tests call this.
        /// </summary>
        public static void SetNextPaymentResult(HuginPaymentResult result) => nextResult = result;

        public static void Payment(double amount)
        {
            RequestedAmount = amount;
            HuginPaymentResult result = nextResult ?? new HuginPaymentResult { IsSuccess = false, PayResult = "DECLINED" };
            nextResult = null;
            PaymentHandler?.Invoke(null, result);
        }
    }
}
