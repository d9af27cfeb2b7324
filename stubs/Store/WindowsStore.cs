/*
 * Stand-in for the Microsoft Store service (Windows.Foundation, Windows.Services.Store), which this
 * machine lacks: only the members that src/StoreBridge.cs calls. Products come from a catalogue
 * file, store-catalogue.json beside the program or the file that STORE_CATALOGUE names. Nothing can
 * be paid for here, so nothing is owned and every purchase answers NotPurchased.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace Windows.Foundation {
  public enum AsyncStatus { Started, Completed }
  public interface IAsyncOperation<T> { AsyncStatus Status { get; } T GetResults(); }
  /// <summary>An operation that is complete when it is handed back.</summary>
  internal class CompletedOperation<T> : IAsyncOperation<T> {
    private readonly T result;
    public CompletedOperation(T result) { this.result = result; }
    public AsyncStatus Status { get { return AsyncStatus.Completed; } }
    public T GetResults() { return result; }
  }
}

namespace Windows.Services.Store {
  using Windows.Foundation;
  /// <summary>
  /// The platform enum also has NetworkError and Error, which this stub never gives.
  /// </summary>
  public enum StoreRateAndReviewStatus { Succeeded, CanceledByUser }
  public enum StorePurchaseStatus { Succeeded, AlreadyPurchased, NotPurchased }
  public enum StoreDurationUnit { Minute, Hour, Day, Week, Month, Year }
  public class StoreRateAndReviewResult { public StoreRateAndReviewStatus Status { get; set; } }
  public class StorePurchaseResult { public StorePurchaseStatus Status { get; set; } }
  public class StorePrice { public string FormattedPrice { get; set; } }
  public class StoreSubscriptionInfo {
    public uint BillingPeriod { get; set; }
    public StoreDurationUnit BillingPeriodUnit { get; set; }
    public bool HasTrialPeriod { get; set; }
  }
  public class StoreSku {
    public bool IsSubscription { get; set; }
    public StoreSubscriptionInfo SubscriptionInfo { get; set; }
  }
  public class StoreProduct {
    public string ProductKind { get; set; }
    public string StoreId { get; set; }
    public string InAppOfferToken { get; set; }
    public StorePrice Price { get; set; }
    public List<StoreSku> Skus { get; set; }
    public bool IsInUserCollection { get { return false; } }
  }
  public class StoreProductQueryResult {
    public Dictionary<string,StoreProduct> Products { get; set; }
    public Exception ExtendedError { get; set; }
  }

  public class StoreContext : MarshalByRefObject {
    /// <summary>A proxy that passes for any interface: it keeps the window that Initialize(IntPtr) gives
    /// as the owner of Store dialogs, and hands every other call to the context.</summary>
    public static StoreContext GetDefault() { return (StoreContext)new WindowProxy(new StoreContext()).GetTransparentProxy(); }

    private class WindowProxy : RealProxy, IRemotingTypeInfo {
      private readonly StoreContext context;
      private IntPtr owner;
      public WindowProxy(StoreContext context) : base(typeof(StoreContext)) { this.context = context; }
      public string TypeName { get; set; }
      public bool CanCastTo(Type type, object o) { return true; }
      /// <summary>
      /// The platform takes the owner window through IInitializeWithWindow and shows Store dialogs
      /// over it; here the handle is only kept, and no dialog ever opens.
      /// </summary>
      public override IMessage Invoke(IMessage message) {
        IMethodCallMessage call = (IMethodCallMessage)message;
        if (call.MethodName != "Initialize") return RemotingServices.ExecuteMessage(context, call);
        owner = (IntPtr)call.Args[0];
        return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
      }
    }

    public IAsyncOperation<StoreRateAndReviewResult> RequestRateAndReviewAppAsync() {
      // The platform shows a rating dialog and reports the user's choice; this stub answers
      // CanceledByUser at once.
      return new CompletedOperation<StoreRateAndReviewResult>(new StoreRateAndReviewResult { Status = StoreRateAndReviewStatus.CanceledByUser });
    }

    public IAsyncOperation<StorePurchaseResult> RequestPurchaseAsync(string storeId) {
      return new CompletedOperation<StorePurchaseResult>(new StorePurchaseResult { Status = StorePurchaseStatus.NotPurchased });
    }

    public IAsyncOperation<StoreProductQueryResult> GetStoreProductsAsync(IEnumerable<string> productKinds, IEnumerable<string> storeIds) {
      StoreProductQueryResult result = new StoreProductQueryResult { Products = new Dictionary<string,StoreProduct>() };
      try {
        string path = Environment.GetEnvironmentVariable("STORE_CATALOGUE") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store-catalogue.json");
        foreach (StoreProduct p in new JavaScriptSerializer().Deserialize<List<StoreProduct>>(File.ReadAllText(path)))
          if (productKinds.Contains(p.ProductKind) && storeIds.Contains(p.StoreId)) result.Products[p.StoreId] = p;
      } catch (Exception ex) { result.ExtendedError = ex; }
      return new CompletedOperation<StoreProductQueryResult>(result);
    }

    public IAsyncOperation<string> GetCustomerCollectionsIdAsync(string serviceTicket, string publisherUserId) {
      return new CompletedOperation<string>(CustomerKey("collections", serviceTicket, publisherUserId));
    }

    public IAsyncOperation<string> GetCustomerPurchaseIdAsync(string serviceTicket, string publisherUserId) {
      return new CompletedOperation<string>(CustomerKey("purchase", serviceTicket, publisherUserId));
    }

    /// <summary>A key that stands for the user to the publisher's service; empty without a ticket.</summary>
    private static string CustomerKey(string kind, string serviceTicket, string publisherUserId) {
      // The Store service issues a signed JSON Web Token as this ID key; the stub instead hashes
      // kind, ticket and user id, so equal inputs give equal keys.
      if (serviceTicket == "") return "";
      using (SHA256 sha = SHA256.Create())
        return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(kind + "\n" + serviceTicket + "\n" + publisherUserId)));
    }
  }
}
