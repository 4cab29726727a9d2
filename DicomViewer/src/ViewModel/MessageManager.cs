/*
 * Wraps MvvmLight's default Messenger to send messages by token, either directly or marshalled to
 * the UI thread through DispatcherHelper.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System;

namespace DicomViewer.ViewModel
{
    public class MessageManager
    {

        public MessageManager()
        {
            // The OnUI methods need DispatcherHelper initialized on the UI thread, so an instance
            // must be built there first.
            DispatcherHelper.Initialize();
        }

        /// <summary>
        /// 在UI线程中发送一个消息,token为"ShowMessage"
        /// </summary>
        /// <param name="msg"></param>
        public static void ShowMsgOnUI(string msg)
        {
            // CheckBeginInvokeOnUI runs the send at once on the UI thread; from other threads it
            // queues the send asynchronously.
            DispatcherHelper.CheckBeginInvokeOnUI(() => Messenger.Default.Send<string>(msg, "ShowMessage"));
        }

        /// <summary>
        /// 在UI线程中发送一个消息,token有外部传进来，主要用于区分不同的消息类型
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="token"></param>
        public static void SendMsgOnUI<T>(T msg, string token)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => Messenger.Default.Send<T>(msg, token));
        }

        /// <summary>
        /// 发送一个消息,token有外部传进来，主要用于区分不同的消息类型
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="token"></param>
        public static void SendMsg<T>(T msg, string token)
        {
            // Sends on the calling thread, so handlers run there synchronously.
            Messenger.Default.Send<T>(msg, token);
        }

        /// <summary>
        /// 发送一个字符串消息
        /// </summary>
        /// <param name="token"></param>
        public static void SendMsg(string token)
        {
            // The argument is sent as the message body with no token, so only string registrations
            // without a token receive it.
            Messenger.Default.Send<String>(token);
        }
    }
}
