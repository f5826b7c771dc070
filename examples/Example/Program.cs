using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Example
{
    /// <summary>
    /// Calls one public method of PrintScanDoctor, named on the command line, and prints its result
    /// as JSON: dotnet run --project examples/Example -- &lt;method&gt; [arguments…]. Arguments are
    /// converted to the parameter types: enum names for enums, JSON for request objects. An out
    /// parameter takes the placeholder argument "-" and is printed beside the result. With
    /// PSDR_TELEMETRY_ID set, telemetry is opted in under that app instance id.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Example <PrintScanDoctor method> [arguments…]");
                return 2;
            }
            Ixvevo.PrintScanDoctor.PrintScanDoctor doctor = new Ixvevo.PrintScanDoctor.PrintScanDoctor();
            string telemetryId = Environment.GetEnvironmentVariable("PSDR_TELEMETRY_ID");
            doctor.Initialize(!string.IsNullOrEmpty(telemetryId), telemetryId ?? "example");

            string[] arguments = args.Skip(1).ToArray();
            // Of overloads such as CheckDeviceSupportsLedm(string) and (uint), the first the arguments convert to,
            // typed parameters before strings: "7447" is a USB product id, "127.0.0.2" an address.
            object[] values = null;
            MethodInfo method = typeof(Ixvevo.PrintScanDoctor.PrintScanDoctor).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .Where(m => m.Name == args[0] && m.GetParameters().Count(p => !p.IsOptional) <= arguments.Length && m.GetParameters().Length >= arguments.Length)
                .OrderBy(m => m.GetParameters().Count(p => p.ParameterType == typeof(string)))
                .FirstOrDefault(m => (values = TryConvert(m, arguments)) != null);
            if (method == null)
            {
                Console.Error.WriteLine($"no public method {args[0]} takes {arguments.Length} argument(s)");
                return 2;
            }
            object result = method.Invoke(method.IsStatic ? null : doctor, values);
            if (method.GetParameters().Any(p => p.IsOut))
            {
                Dictionary<string, object> withOut = new Dictionary<string, object> { ["result"] = result };
                foreach (ParameterInfo parameter in method.GetParameters().Where(p => p.IsOut))
                {
                    withOut[parameter.Name] = values[parameter.Position];
                }
                result = withOut;
            }
            Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented, new StringEnumConverter()));
            return 0;
        }

        /// <summary>
        /// The method's argument values, or null when an argument is no number of its parameter's type.
        /// </summary>
        private static object[] TryConvert(MethodInfo method, string[] arguments)
        {
            try
            {
                return method.GetParameters().Select((parameter, i) => parameter.IsOut ? null : i < arguments.Length ? Convert(arguments[i], parameter.ParameterType) : parameter.DefaultValue).ToArray();
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return null;
            }
        }

        private static object Convert(string argument, Type type)
        {
            if (type == typeof(string))
            {
                return argument;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, argument, true);
            }
            if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(argument, type);
            }
            return JsonConvert.DeserializeObject(argument, type, new StringEnumConverter());
        }
    }
}
