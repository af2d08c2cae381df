/*
 * Helpers for checking, trimming and converting strings. ContainsData, TrimData, IsTrue and
 * ToIntOrZero give false, an empty string or zero for null or blank input instead of throwing.
 * IsTrue accepts y, t, yes or true in any letter case, so "YES" is true and "1" is false.
 * ToIntOrZero turns "42" into 42 and "4x" into 0.
 */
namespace Torrador.DeviceManager.Shared.Extensions
{
    public static class StringExtensions
    {
        private static List<string> _trues = [
            "y", "t", "yes", "true"
        ];

		public static bool ContainsData(this string str)
		{
			return !string.IsNullOrWhiteSpace(str);
		}

		public static string TrimData(this string str)
		{
			if (ContainsData(str))
				return str.Trim();

			return string.Empty;
		}

		public static bool IsTrue(this string str)
        {
            return _trues.Any(x => x.Equals(str, StringComparison.OrdinalIgnoreCase));
        }

		public static int ToIntOrZero(this string str)
        {
            if (int.TryParse(str, out int result))
                return result;

            return 0;
        }

        public static string Format(this string str, params string[] args)
        {
            return string.Format(str, args);
        }
    }
}
