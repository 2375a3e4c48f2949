/*
 * One broker reply (send, order ack, deal or cancel) as a timed work item. SearchKeys are the keys
 * this reply is looked up by, ReportKey is the key for the reply expected next, and NextPoolTypes
 * lists the reply pools that follow. The static Build methods fix the type, keys, pools and
 * request flag for each case. Successful send and order replies list the Order, Deal and Cancel
 * pools, and every other builder lists none. ReceivedTime comes from the base parameterless
 * constructor, so it is the construction time.
 */
using System;

namespace Core.BaseBroker
{
    public class ReplyWork : AOrderWork
    {

        /// <summary>
        /// The reply counts as obsolete 120 seconds after it was received; received at 10:00:00
        /// gives an ObsoleteTime of 10:02:00.
        /// </summary>
        private const int ObsoleteSecond = 120;

        public ReplyType ReplyType { get; private set; }
        /// <summary>
        /// 目前是否操作請求有成功 (送單請求，刪單請求，改單請求)
        /// </summary>
        public bool RequestSuccess { get; set; }
        public DateTime ObsoleteTime { get { return ReceivedTime.AddSeconds(ObsoleteSecond); } }

        public DateTime? DealTime { get; set; }
        public int DealQty { get; set; }
        public double DealPrice { get; set; }

        public string OrderNo { get; set; }

        public int ChgQty { get; set; }
        public string TypeString
        {
            get
            {
                // Gives a Chinese label for each of the four reply types and an empty string for
                // any other value.
                switch (ReplyType)
                {
                    case ReplyType.Send: return "送單";
                    case ReplyType.Order: return "委託";
                    case ReplyType.Deal: return "成交";
                    case ReplyType.Cancel: return "刪單";
                    default: return "";
                }
            }
        }

        public string Message { get; set; }
        public object OriginalData { get; set; }

        /// <summary>
        /// The single-key overloads wrap the key in a one-element array and forward to the array
        /// form.
        /// </summary>
        public ReplyWork(ReplyType type, string searchKey, string reportKey, ReplyType[] nextPoolTypes)
            : this(type, new string[] { searchKey }, reportKey, nextPoolTypes)
        { }

        /// <summary>
        /// These initializers run first and then the constructor overwrites them, so null arguments
        /// leave the properties null.
        /// </summary>
        public ReplyType[] NextPoolTypes { get; private set; } = new ReplyType[0];
        public string[] SearchKeys { get; private set; } = new string[0];
        public string ReportKey { get; private set; } = string.Empty;

        public ReplyWork(ReplyType type, string[] searchKeys, string reportKey, ReplyType[] nextPoolTypes)
        {
            this.ReportKey = reportKey;
            this.ReplyType = type;
            this.SearchKeys = searchKeys;
            this.NextPoolTypes = nextPoolTypes;
        }

        public static ReplyWork BuildCancelOKReply(string searchKey, int chgQty, string msg, object originalData)
        { return BuildCancelOKReply(new string[] { searchKey }, chgQty, msg, originalData); }
        /// <summary>
        /// A successful cancel has no report key and no next pools; ChgQty carries the canceled
        /// quantity.
        /// </summary>
        public static ReplyWork BuildCancelOKReply(string[] searchKeys, int chgQty, string msg, object originalData)
        {
            return new ReplyWork(ReplyType.Cancel, searchKeys, "", new ReplyType[0])
            {
                ChgQty = chgQty,
                RequestSuccess = true,
                Message = msg,
                OriginalData = originalData
            };
        }

        public static ReplyWork BuildCancelFailedReply(string searchKey, string msg, object originalData)
        { return BuildCancelFailedReply(new string[] { searchKey }, msg, originalData); }
        /// <summary>
        /// A failed cancel sets no quantity and opens no further pools.
        /// </summary>
        public static ReplyWork BuildCancelFailedReply(string[] searchKeys, string msg, object originalData)
        {
            return new ReplyWork(ReplyType.Cancel, searchKeys, "", new ReplyType[0])
            {
                RequestSuccess = false,
                Message = msg,
                OriginalData = originalData
            };
        }

        public static ReplyWork BuildSendOKReply(string searchKey, string ackKey, string msg, object originalData)
        { return BuildSendOKReply(new string[] { searchKey }, ackKey, msg, originalData); }
        /// <summary>
        /// After a successful send, ackKey becomes the ReportKey and the Order, Deal and Cancel
        /// pools follow.
        /// </summary>
        public static ReplyWork BuildSendOKReply(string[] searchKeys, string ackKey, string msg, object originalData)
        {
            return new ReplyWork(ReplyType.Send, searchKeys, ackKey, new ReplyType[]
                    { ReplyType.Order, ReplyType.Deal, ReplyType.Cancel })
            {
                Message = msg,
                RequestSuccess = true,
                OriginalData = originalData
            };
        }

        public static ReplyWork BuildSendFailedReply(string searchKey, string ackKey, string msg, object originalData)
        { return BuildSendFailedReply(new string[] { searchKey }, ackKey, msg, originalData); }
        /// <summary>
        /// A failed send keeps ackKey as the ReportKey but lists no next pools.
        /// </summary>
        public static ReplyWork BuildSendFailedReply(string[] searchKeys, string ackKey, string msg, object originalData)
        {
            return new ReplyWork(ReplyType.Send, searchKeys, ackKey, new ReplyType[0])
            {
                Message = msg,
                RequestSuccess = false,
                OriginalData = originalData
            };
        }

        public static ReplyWork BuildOrderOKReply(string searchKey, string replyKey, string orderNo, string msg, object originalData)
        { return BuildOrderOKReply(new string[] { searchKey }, replyKey, orderNo, msg, originalData); }
        /// <summary>
        /// A successful order ack carries the exchange order number and keeps the Order, Deal and
        /// Cancel pools open for later replies.
        /// </summary>
        public static ReplyWork BuildOrderOKReply(string[] searchKeys, string replyKey, string orderNo, string msg, object originalData)
        {
            return new ReplyWork(ReplyType.Order, searchKeys, replyKey, new ReplyType[] { ReplyType.Order, ReplyType.Deal, ReplyType.Cancel })
            {
                OrderNo = orderNo,
                Message = msg,
                RequestSuccess = true,
                OriginalData = originalData
            };
        }

        public static ReplyWork BuildOrderFailedReply(string searchKey, string replyKey, string orderNo, string msg, object originalData)
        { return BuildOrderFailedReply(new string[] { searchKey }, replyKey, orderNo, msg, originalData); }
        /// <summary>
        /// A failed order ack keeps the order number and message but lists no next pools.
        /// </summary>
        public static ReplyWork BuildOrderFailedReply(string[] searchKeys, string replyKey, string orderNo, string msg, object originalData)
        {
            return new ReplyWork(ReplyType.Order, searchKeys, replyKey, new ReplyType[0])
            {
                OrderNo = orderNo,
                Message = msg,
                RequestSuccess = false,
                OriginalData = originalData
            };
        }

        public static ReplyWork BuildDealReply(string searchKey, int dealQty, double dealPri, DateTime? dealTime, string msg, object originalData)
        { return BuildDealReply(new string[] { searchKey }, dealQty, dealPri, dealTime, msg, originalData); }
        /// <summary>
        /// A deal reply always has RequestSuccess true and no report key. DealTime may be null when
        /// the source gives no time.
        /// </summary>
        public static ReplyWork BuildDealReply(string[] searchKeys, int dealQty, double dealPri, DateTime? dealTime, string msg, object originalData)
        {
            return new ReplyWork(ReplyType.Deal, searchKeys, "", new ReplyType[0])
            {
                RequestSuccess = true,
                DealQty = dealQty,
                DealPrice = dealPri,
                DealTime = dealTime,
                OriginalData = originalData,
                Message = msg
            };
        }
    }
}
