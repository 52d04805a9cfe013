// Stand-in of the Java side of the LanvaRen ABPM jar (package com.lanvaren.abpm) that the 001
// binding reaches through the JNI stand-in (Java/Interop.cs routes by class and member name): the
// classes and members the app calls. The jar is absent, so the coder keeps to a plain text layout
// of its own, the one the recorder stand-in (LanvaRenRecorder.cs) speaks:
//   command: "Name\nField=Value\n..." in ASCII, zero-padded to whole 64-byte blocks; its Length
//            counts those blocks, and its Data has room after them for the reply;
//   reply:   the same text, read back into Data, Length = the bytes received.
// Byte arrays are written as "0,15,0,60", times as "yyyy-MM-dd HH:mm:ss".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Java.Interop;

namespace Com.Lanvaren.Abpm
{
    [JavaClass("com/lanvaren/abpm/SyreliaUsbBuffer")]
    internal sealed class SyreliaUsbBuffer
    {
        public byte[] Data;
        public short Length;
    }

    [JavaClass("com/lanvaren/abpm/SyreliaABPSystemInfo")]
    internal sealed class SyreliaABPSystemInfo
    {
        public string PatientName, PatientID, BedID, InitTime;
        public int Gender, Weight, Height, SampleMode, SampleInterval, DayTimeStart, DayTimeEnd, ItemFlag, RecordNum;
        public byte[] SampleConfig = new byte[4];
        public bool NoResult, Silence;
    }

    [JavaClass("com/lanvaren/abpm/SyreliaABPResultInfo")]
    internal sealed class SyreliaABPResultInfo
    {
        public int SBP, DBP, HR;
        public string DateTime;
    }

    /// <summary>The items of a system info; ItemFlag ORs the flags of those set.</summary>
    [JavaClass("com/lanvaren/abpm/SyreliaABPItem")]
    internal sealed class SyreliaABPItem
    {
        public static readonly SyreliaABPItem BABP_Item_SampleMode = new SyreliaABPItem(0x01);
        public static readonly SyreliaABPItem BABP_Item_DayTime = new SyreliaABPItem(0x02);
        public static readonly SyreliaABPItem BABP_Item_NoResult = new SyreliaABPItem(0x04);
        public static readonly SyreliaABPItem BABP_Item_Silence = new SyreliaABPItem(0x08);

        public int nItemFlag;

        SyreliaABPItem(int flag) { nItemFlag = flag; }
    }

    [JavaClass("com/lanvaren/abpm/SyreliaABPCoder")]
    internal static class SyreliaABPCoder
    {
        public static SyreliaUsbBuffer GetSystemInfo_cmd() => Command("GetSystemInfo");

        public static SyreliaABPSystemInfo GetSystemInfo_reply(SyreliaUsbBuffer reply) =>
            Reply(reply, "GetSystemInfo") is { } fields ? LanvaRenText.ToObject<SyreliaABPSystemInfo>(fields) : null;

        public static SyreliaUsbBuffer SyncTime_cmd() =>
            Command("SyncTime", ("Time", DateTime.Now.ToString(LanvaRenText.TimeFormat, CultureInfo.InvariantCulture)));

        public static int SyncTime_reply(SyreliaUsbBuffer reply) => Result(reply, "SyncTime");

        public static SyreliaUsbBuffer InitializeDevice_cmd(SyreliaABPSystemInfo info) =>
            Command("InitializeDevice", LanvaRenText.FieldsOf(info).ToArray());

        public static int InitializeDevice_reply(SyreliaUsbBuffer reply) => Result(reply, "InitializeDevice");

        public static SyreliaUsbBuffer GetResultInfo_cmd(int index) => Command("GetResultInfo", ("Index", index.ToString(CultureInfo.InvariantCulture)));

        public static SyreliaABPResultInfo GetResultInfo_reply(SyreliaUsbBuffer reply) =>
            Reply(reply, "GetResultInfo") is { } fields ? LanvaRenText.ToObject<SyreliaABPResultInfo>(fields) : null;

        static SyreliaUsbBuffer Command(string name, params (string Key, string Value)[] fields)
        {
            var text = LanvaRenText.Encode(name, fields);
            var length = (text.Length / 64 + 1) * 64;
            var data = new byte[length + 1024];
            Array.Copy(text, data, text.Length);
            return new SyreliaUsbBuffer { Data = data, Length = (short)length };
        }

        /// <summary>The reply's fields, or null when nothing (or another reply) came back.</summary>
        static Dictionary<string, string> Reply(SyreliaUsbBuffer reply, string name)
        {
            if (reply == null || reply.Data == null || reply.Length <= 0)
                return null;
            var (replyName, fields) = LanvaRenText.Decode(reply.Data, reply.Length);
            return replyName == name ? fields : null;
        }

        static int Result(SyreliaUsbBuffer reply, string name) =>
            Reply(reply, name) is { } fields && fields.TryGetValue("Result", out var result) ? int.Parse(result, CultureInfo.InvariantCulture) : -1;
    }

    /// <summary>The text layout shared by the coder and the recorder stand-in.</summary>
    internal static class LanvaRenText
    {
        internal const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        internal static byte[] Encode(string name, IEnumerable<(string Key, string Value)> fields) =>
            Encoding.ASCII.GetBytes(name + "\n" + string.Concat(fields.Select(f => f.Key + "=" + f.Value + "\n")));

        internal static (string Name, Dictionary<string, string> Fields) Decode(byte[] data, int length)
        {
            var lines = Encoding.ASCII.GetString(data, 0, length).TrimEnd('\0').Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var fields = lines.Skip(1).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
            return (lines.FirstOrDefault(), fields);
        }

        internal static IEnumerable<(string Key, string Value)> FieldsOf(object javaObject) =>
            javaObject.GetType().GetFields().Where(f => !f.IsStatic).Select(f => (f.Name, Format(f.GetValue(javaObject))));

        internal static T ToObject<T>(IDictionary<string, string> fields) where T : new()
        {
            var javaObject = new T();
            foreach (var field in typeof(T).GetFields().Where(f => !f.IsStatic))
                if (fields.TryGetValue(field.Name, out var text))
                    field.SetValue(javaObject, field.FieldType == typeof(byte[])
                        ? text.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(byte.Parse).ToArray()
                        : Convert.ChangeType(text, field.FieldType, CultureInfo.InvariantCulture));
            return javaObject;
        }

        static string Format(object value) => value is byte[] bytes ? string.Join(",", bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
