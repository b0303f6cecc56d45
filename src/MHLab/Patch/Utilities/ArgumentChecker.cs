/*
 * Reports whether the command-line argument starting with a given parameter carries an expected
 * value.
 */
using System;

namespace MHLab.Patch.Utilities
{
    public static class ArgumentChecker
    {
        public static bool IsLaunchedWithCorrectParameter(string parameter, string expectedValue)
        {
            var arguments = Environment.GetCommandLineArgs();

            foreach (var argument in arguments)
            {
                // Only the first matching argument decides, e.g. "-mode=dev" with parameter
                // "-mode" yields "dev".
                if (argument.StartsWith(parameter))
                {
                    var value = argument.Replace($"{parameter}=", "");
                    return value == expectedValue;
                }
            }

            return false;
        }
    }
}
