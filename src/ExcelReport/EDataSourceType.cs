/*
 * Lists the data sources an Excel report can draw on. Every member has an explicit value from 0 to
 * 27, so inserting or reordering members does not change the number of any existing one.
 */
namespace ReportManagerLib.ExcelReport
{
	/// <summary>
	/// 数据源的枚举
	/// </summary>
	public enum EDataSourceType
	{
		/// <summary>
		/// Default is 0, so an unassigned field or a default(EDataSourceType) reads as Default.
		/// </summary>
		Default = 0,
		UserInfo = 1,
		CuurOpInfo = 2,
		BillMasterInfo = 3,
		BillDetailInfo = 4,
		BillByChargeItemSum = 5,
		SalesCustomerClue = 6,
		SalesCustomerClueInformedWay = 7,
		CouponsSendInfo = 8,
		CouponsUseInfo = 9,
		DiscountApproveInfo = 10,
		CouponsPersonalSettled = 11,
		CouponsCompanySettled = 12,
		CouponsGroupSettled = 13,
		MaterialApplyBuyBill = 14,
		ApplyInStoreHouseBill = 15,
		OutStoreHouseBill = 16,
		ChargeStandard = 17,
		RentChargeDetail = 18,
		ReceiptPaymentSummary = 19,
		MonthClosingInOutLeft = 20,
		CouponsUseSummary = 21,
		ChargeItemInfo = 22,
		ChargeInYearInfo = 23,
		IndexTypeInfo = 24,
		ChargePamentSumByBillNum = 25,
		SalesBillMasterInfo = 26,
		SalesBillDetailInfo = 27
	}
}
