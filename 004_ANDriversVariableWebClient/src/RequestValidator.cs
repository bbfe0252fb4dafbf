/*
 * Runs data-annotation validation on a calibration request. It returns the verdict together with
 * every failure, which the web client logs before refusing to send.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using AN.Drivers.Variable.WebClient.DTOs.Requests;

namespace AN.Drivers.Variable.WebClient
{
	internal static class RequestValidator
	{
		public static (bool isValid, IEnumerable<ValidationResult> results ) ValidateCalibrationEventDataRequest(CalibrationEventDataRequest request)
		{
			var validationContext = new ValidationContext(request, null, null);
			var validationResults = new List<ValidationResult>();
			// validateAllProperties must stay true, or only [Required] is checked and the
			// 12-character serial rule is skipped.
			var isValid = Validator.TryValidateObject(request, validationContext, validationResults, validateAllProperties: true);

			return ( isValid, validationResults );
		}
	}
}
