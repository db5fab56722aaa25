using System;
using Ibe200.Database;

namespace nsoftware.IPWorksEDI
{
	/// <summary>
	/// One error found by a validator: what went wrong and where.
	/// </summary>
	public class ValidationErrorDetail : ICloneable
	{
		private readonly NativeValidationErrorDetail detail;

		internal ValidationErrorDetail(NativeValidationErrorDetail detail)
		{
			this.detail = detail;
		}

		public int ErrorCode { get { return detail.Id(); } }
		public string Message { get { return detail.Name(); } }
		public int SegmentNumber { get { return detail.Index(); } }
		public string SegmentTag { get { return detail.Type(); } }
		public string TechnicalErrorCode { get { return detail.Description(); } }
		public string SegmentErrorCode { get { return detail.Reference(); } }
		public string ElementErrorCode { get { return detail.Code(); } }
		public int ElementPosition { get { return detail.MinLength(); } }
		public int Line { get { return detail.MaxLength(); } }
		public int Column { get { return detail.Occurs(); } }

		internal NativeValidationErrorDetail Unwrap()
		{
			return detail;
		}

		public object Clone()
		{
			return new ValidationErrorDetail((NativeValidationErrorDetail)detail.Clone());
		}
	}
}
