/*
 * Checks and redeems coupon codes and remembers redeemed ones in the settings store. Redeem sends
 * the escaped code to the configured URL through a ProcedureWww, and a ProcedureAction in the same
 * sequence then passes the finished request to HandleAnswer, so a ProcedureManager must be
 * running. HandleAnswer maps the server's result attribute either to success, which appends the
 * code and raises redeemSuccess, or to an Error sent through Fail and redeemFailed. CanRedeem
 * checks only the local list, and ConsumeAllCoupons clears it.
 */
using UnityEngine;
using System;
using System.Xml.Linq;

namespace Fenvaria {
	/// <summary>
	/// Redeems coupon codes against the server at config "Coupons.RedeemUrl"; redeemed codes are
	/// kept in settings "Coupons.redeemed", separated by ';'.
	/// </summary>
	public class CouponManager : MonoBehaviour {
		public Store settings;
		public Store config;
		public event Action<string, string> redeemSuccess;
		public event Action<string, Error> redeemFailed;
		private const string RedeemedKey = "Coupons.redeemed";

		public enum Error {
			None,
			InvalidCode,
			AlreadyRedeemed,
			Expired,
			Unknown,
			NetworkOrServerError,
		}

		public Error CanRedeem(string code) {
			string redeemed = settings.Get<string>(RedeemedKey, "");
			// An empty code always counts as already redeemed, because splitting an empty list
			// still yields one empty entry.
			if (Array.IndexOf(redeemed.Split(';'), code) >= 0) {
				return Error.AlreadyRedeemed;
			}
			return Error.None;
		}

		/// <summary>
		/// Reports later through redeemSuccess or redeemFailed; a missing URL fails at once.
		/// </summary>
		public void Redeem(string code) {
			string url = config.Get<string>("Coupons.RedeemUrl", null);
			if (string.IsNullOrEmpty(url)) {
				Log.print("[!] CouponManager: no redeem url");
				Fail(code, Error.NetworkOrServerError);
				return;
			}
			var www = new ProcedureWww(url + "?code=" + Uri.EscapeDataString(code));
			new ProcedureSequence(www, new ProcedureAction(delegate() {
				HandleAnswer(code, www);
			})).Start();
		}

		public void ConsumeAllCoupons() {
			Log.print("[i] CouponManager: forgetting redeemed coupons");
			settings.Remove(RedeemedKey);
		}

		/// <summary>
		/// The server answers e.g. &lt;coupon result="ok" payload="remove-ads" /&gt;.
		/// </summary>
		private void HandleAnswer(string code, ProcedureWww www) {
			if (!www.success) {
				Fail(code, Error.NetworkOrServerError);
				return;
			}
			string result = null;
			string payload = null;
			// Text that is not XML, or a root other than coupon, leaves result null and ends as
			// Error.Unknown.
			try {
				XElement root = XDocument.Parse(www.text).Root;
				if (root.Name == "coupon") {
					result = XmlUtils.GetStringAttrib(root, "result", null);
					payload = XmlUtils.GetStringAttrib(root, "payload", null);
				}
			}
			catch (Exception) {
			}
			if (result == "ok") {
				string redeemed = settings.Get<string>(RedeemedKey, "");
				// For example, stored "A;B" plus code C becomes "A;B;C", while an empty list
				// stores just the code with no leading separator.
				settings.Set(RedeemedKey, redeemed == "" ? code : redeemed + ";" + code);
				Log.print("[i] CouponManager: redeemed " + code + ", payload: " + payload);
				if (redeemSuccess != null) {
					redeemSuccess(code, payload);
				}
			}
			else if (result == "invalid") {
				Fail(code, Error.InvalidCode);
			}
			else if (result == "expired") {
				Fail(code, Error.Expired);
			}
			else if (result == "redeemed") {
				Fail(code, Error.AlreadyRedeemed);
			}
			else {
				Fail(code, Error.Unknown);
			}
		}

		private void Fail(string code, Error error) {
			Log.print("[!] CouponManager: redeem " + code + " failed: " + error);
			if (redeemFailed != null) {
				redeemFailed(code, error);
			}
		}
	}
}
