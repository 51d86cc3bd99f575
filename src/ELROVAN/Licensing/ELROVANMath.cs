/*
 * Computes the greatest common divisor of a list of expiry times, ignoring zero entries.
 */
using System;
using System.Collections.Generic;
using GalvoMex;

namespace ELROVAN.Licensing {

	// Calculates lowest common license safety expiry interval
	public static class ELROVANMath {
		public static int GreatestCommonDivisor(List<int> numbersArgument) {
			int divisor = default, index = default;
			if (numbersArgument == null) {
				throw new ArgumentNullException(nameof(numbersArgument));
			}
			if (numbersArgument.Exists(n => n == 0)) {
				ELROVANDiagnostics.TraceWarning("Missing License Safety Expire Time, defaulting to zero", new System.Object[] { "LicenseRecord" });
			}
			List<int> numbers = new List<int>(numbersArgument); // modifiable copy of input list
			// Dropping zeros keeps them out of the minimum and divisibility checks.
			numbers.RemoveAll(n => n == 0);
			int hcf = 0;
			try {
				// determine lowest no. in list
				divisor = numbers[0];
				for (index = 0; index < numbers.Count; index++) {
					divisor = Math.Min(divisor, numbers[index]);
				}
				// Counting down from the minimum, the first value dividing every entry wins: for
				// {12, 18}, 6.
				for (int hcftest = divisor; hcftest > 0; hcftest--) {
					if ((divisor % hcftest) != 0) {
						continue;
					}

					// (WHILE loop)
					int i = 0;
					while (i < numbers.Count) {
						if ((numbers[i] % hcftest) == 0) {
							hcf++;
						}
						i++;
					}

					// hcf doubles as a match counter, reset on a miss.
					if (hcf == numbers.Count) {
						hcf = hcftest;
						break;
					}
					else {
						hcf = 0;
					}
				}
			}
			catch (Exception ex) {
				// An empty list after removal throws at numbers[0] and lands here with hcf still
				// zero.
				ExceptionHandler.HandleException(ex);
			}
			return hcf;
		}

	}
}
