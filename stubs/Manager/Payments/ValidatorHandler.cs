// Stand-in for the kiosk's hardware library (Manager), cash validator: a device. It stacks no note
// by itself; only a test's own call to Validator.Stack raises Stacked.
using System;

namespace Manager.ValidatorHandlers
{
    public class ValidatorResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class Validator
    {
        public event EventHandler<double> Stacked;

        /// <summary>
        /// Stacks a note of the given value.
        /// </summary>
        public void Stack(double value) => Stacked?.Invoke(this, value);
    }

    public static class ValidatorHandler
    {
        public static Validator Validator { get; private set; }

        public static void Init() => Validator = new Validator();

        public static ValidatorResult Search() => new ValidatorResult { Success = Validator != null, Message = Validator != null ? "Validator found" : "Validator not initialized" };

        public static ValidatorResult Connect() => new ValidatorResult { Success = Validator != null, Message = Validator != null ? "Connected" : "Validator not initialized" };

        public static ValidatorResult Disconnect() => new ValidatorResult { Success = true, Message = "Disconnected" };
    }
}
