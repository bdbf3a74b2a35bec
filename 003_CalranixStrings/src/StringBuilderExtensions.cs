/*
 * Appends an integer as zero-padded decimal text without building a temporary string, using one
 * shared static digit buffer.
 */
namespace Calranix.Strings {
	using System.Collections.Generic;
	using System.Text;

	public static class StringBuilderExtensions {
		static List<char> _numBuffer = new List<char>(16);

		public static void AppendNumber(this StringBuilder stringBuilder, int number, int minDigits) {
		    if (number < 0) {
		        stringBuilder.Append('-');
		        number = -number;
		    }
		    
		    int count = 0;
		    _numBuffer.Clear();
		    do {
		        int digit = number % 10;
		        _numBuffer.Add((char) ('0' + digit));
		        number /= 10;
		        count++;
		    } while (number > 0 || count < minDigits);

		    // Digits were stored lowest first (42 with minDigits 4 gives 2,4,0,0), so they are
		    // appended in reverse.
		    count--;
		    for (; count >= 0; count--) {
		        stringBuilder.Append(_numBuffer[count]);
		    }
		}
	}
}
