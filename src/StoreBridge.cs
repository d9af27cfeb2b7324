/*
 * Handles one Store request per run and writes exactly one JSON line to standard output. Main
 * checks that the process runs from a package, reads a JSON request from standard input, ties the
 * Store context to the window handle passed as the only argument, and dispatches on "action".
 * Every Store call blocks in Wait. Any thrown exception becomes a store-unavailable reply carrying
 * its HResult.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Windows.Foundation;
using Windows.Services.Store;
using System.Web.Script.Serialization;
using System.Windows.Forms;
internal class StoreBridge {
  /// <summary>
  /// Store dialogs need an owner window, so the context is cast to this COM interface and given the
  /// caller's window handle.
  /// </summary>
  [ComImport][Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IInitializeWithWindow { void Initialize(IntPtr hwnd); }
  [DllImport("kernel32.dll", CharSet=CharSet.Unicode)]
  private static extern int GetCurrentPackageFullName(ref uint length, StringBuilder name);
  /// <summary>
  /// Input or output longer than this limit makes the serializer throw, which ends in the
  /// store-unavailable reply.
  /// </summary>
  private static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = 65536 };
  /// <summary>
  /// Polls every 20 ms and calls DoEvents between polls, so this STA thread keeps handling window
  /// messages while Store UI is open.
  /// </summary>
  private static T Wait<T>(IAsyncOperation<T> operation) {
    while (operation.Status == AsyncStatus.Started) { Application.DoEvents(); Thread.Sleep(20); }
    return operation.GetResults();
  }
  [STAThread]
  static void Main(string[] args) {
    try {
      uint length = 0;
      // The length query uses a zero length and a null buffer. Any return other than 122 replies
      // store-install-required before the arguments or input are read.
      if (GetCurrentPackageFullName(ref length, null) != 122) { Print(new { ok = false, error = "store-install-required" }); return; }
      if (args.Length != 1) throw new ArgumentException();
      Dictionary<string,object> req = Json.Deserialize<Dictionary<string,object>>(Console.ReadLine());
      StoreContext context = StoreContext.GetDefault();
      ((IInitializeWithWindow)context).Initialize(new IntPtr(long.Parse(args[0])));
      string action = (string)req["action"];
      if (action == "review") {
        StoreRateAndReviewResult r = Wait(context.RequestRateAndReviewAppAsync());
        Print(new { ok = r.Status == StoreRateAndReviewStatus.Succeeded, status = r.Status.ToString() }); return;
      }
      // If the request has no product, this default ID is used, and the default ID needs no token.
      string product = req.ContainsKey("product") ? (string)req["product"] : "9NK3HPGJM8F2";
      string token = req.ContainsKey("token") ? (string)req["token"] : "";
      // For example, product "ABCDEF123456" with token "pro_1" passes. The same product with an
      // empty or uppercase token throws.
      if (!Regex.IsMatch(product, "^[A-Z0-9]{12}$") || (product != "9NK3HPGJM8F2" && !Regex.IsMatch(token, "^[a-z0-9_]{1,64}$"))) throw new ArgumentException();
      if (action == "product") {
        StoreProductQueryResult query = Wait(context.GetStoreProductsAsync(new[] { "Durable" }, new[] { product }));
        if (query.ExtendedError != null) throw query.ExtendedError;
        foreach (KeyValuePair<string,StoreProduct> entry in query.Products) {
          StoreProduct p = entry.Value;
          // A product counts only if both its StoreId and its offer token match. The default
          // product must carry the fixed token.
          if (p.StoreId == product && (product == "9NK3HPGJM8F2" ? p.InAppOfferToken == "zalnelin_remote_pro_365" : p.InAppOfferToken == token)) {
            // Only the first SKU decides the subscription fields. With no SKUs, periodic is false,
            // period is 0 and unit is empty.
            StoreSku sk = p.Skus.Count > 0 ? p.Skus[0] : null;
            bool periodic = sk != null && sk.IsSubscription;
            Print(new { ok = true, available = true, price = p.Price.FormattedPrice, owned = p.IsInUserCollection, periodic = periodic, period = periodic ? (int)sk.SubscriptionInfo.BillingPeriod : 0, unit = periodic ? sk.SubscriptionInfo.BillingPeriodUnit.ToString() : "", trial = periodic && sk.SubscriptionInfo.HasTrialPeriod }); return;
          }
        }
        Print(new { ok = true, available = false });
      } else if (action == "purchase") {
        StorePurchaseResult result = Wait(context.RequestPurchaseAsync(product));
        // AlreadyPurchased also sets ok to true, because the user then owns the product.
        Print(new { ok = result.Status == StorePurchaseStatus.Succeeded || result.Status == StorePurchaseStatus.AlreadyPurchased, status = result.Status.ToString() });
      } else if (action == "collections" || action == "purchase-id") {
        string ticket = (string)req["ticket"], reference = (string)req["reference"];
        // A missing key throws from the indexer, and a null value throws on Length. Both end in
        // store-unavailable.
        if (ticket.Length > 32000 || reference.Length > 128) throw new ArgumentException();
        string value = action == "collections" ? Wait(context.GetCustomerCollectionsIdAsync(ticket, reference)) : Wait(context.GetCustomerPurchaseIdAsync(ticket, reference));
        Print(new { ok = !String.IsNullOrEmpty(value), value = value });
      } else throw new ArgumentException();
    } catch (Exception ex) { Print(new { ok = false, error = "store-unavailable", detail = ex.HResult.ToString("X8") }); }
  }
  private static void Print(object value) {
    string raw = Json.Serialize(value);
    StringBuilder sb = new StringBuilder(raw.Length);
    foreach (char ch in raw) if (ch > '~') sb.Append("\\u").Append(((int)ch).ToString("x4")); else sb.Append(ch);
    Console.WriteLine(sb.ToString());
  }
}
