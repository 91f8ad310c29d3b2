// Stand-in for the Milestone XProtect MIP SDK (VideoOS.Platform.Messaging): messages between the
// Smart Client and its plug-ins.
using System;
using VideoOS.Platform.Client;

namespace VideoOS.Platform.Messaging
{
    /// <summary>Receives a message sent to the destination from the source.</summary>
    public delegate object MessageReceiver(Message message, FQID destination, FQID source);

    public class Message
    {
        public Message(string messageId, object data = null)
        {
            MessageId = messageId;
            Data = data;
        }

        public string MessageId { get; }
        public object Data { get; set; }
    }

    public static class MessageId
    {
        public static class SmartClient
        {
            public const string ThemeChangedIndication = "SmartClient.ThemeChangedIndication";
            public const string ShownWorkSpaceChangedIndication = "SmartClient.ShownWorkSpaceChangedIndication";
            public const string WorkSpaceStateChangedIndication = "SmartClient.WorkSpaceStateChangedIndication";
        }
    }

    /// <summary>Takes the messages with this id.</summary>
    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }
    }

    /// <summary>Takes the messages with this id for the playback controller of a window.</summary>
    public class PlaybackControllerFilter : MessageIdFilter
    {
        public PlaybackControllerFilter(string messageId, WindowInformation windowInformation) : base(messageId)
        {
        }
    }

    public class PlaybackCommandData
    {
        public string Command { get; set; }
        public DateTime DateTime { get; set; }
    }

    public class PlaybackTimeInformationData
    {
        public FQID Item { get; set; }
        public DateTime CurrentTime { get; set; }
        public DateTime NextTime { get; set; }
        public DateTime PreviousTime { get; set; }
    }
}
