// Stand-in for rzdcxLib, a third-party COM DICOM toolkit that no package registry serves. It holds
// only the members that this project calls: a DCXOBJ made with new DCXOBJ() reads a DICOM Part 10
// file (explicit VR little endian) with openFile, and its iterators hand out the elements, and a
// sequence's items, as real COM objects, so that Marshal.ReleaseComObject works on them under Mono.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace rzdcxLib
{
    /// <summary>DICOM attributes as group &lt;&lt; 16 | element.</summary>
    public enum DICOM_TAGS_ENUM
    {
        RegionSpatialFormat = 0x00186012,
        RegionDataType = 0x00186014,
        RegionFlags = 0x00186016,
        RegionLocationMinX0 = 0x00186018,
        RegionLocationMinY0 = 0x0018601A,
        RegionLocationMaxX1 = 0x0018601C,
        RegionLocationMaxY1 = 0x0018601E,
        ReferencePixelX0 = 0x00186020,
        ReferencePixelY0 = 0x00186022,
        PhysicalUnitsXDirection = 0x00186024,
        PhysicalUnitsYDirection = 0x00186026,
        ReferencePixelPhysicalValueX = 0x00186028,
        ReferencePixelPhysicalValueY = 0x0018602A,
        PhysicalDeltaX = 0x0018602C,
        PhysicalDeltaY = 0x0018602E,
        TransducerFrequency = 0x00186030,
        TransducerType = 0x00186031,
        PulseRepetitionFrequency = 0x00186032,
        DopplerCorrectionAngle = 0x00186034,
        SteeringAngle = 0x00186036,
        DopplerSampleVolumeXPosition = 0x00186039,
        RETIRED_DopplerSampleVolumeYPosition = 0x0018603A,
        DopplerSampleVolumeYPosition = 0x0018603B,
        RETIRED_TMLinePositionX0 = 0x0018603C,
        TMLinePositionX0 = 0x0018603D,
        RETIRED_TMLinePositionY0 = 0x0018603E,
        TMLinePositionY0 = 0x0018603F,
        RETIRED_TMLinePositionX1 = 0x00186040,
        TMLinePositionX1 = 0x00186041,
        RETIRED_TMLinePositionY1 = 0x00186042,
        TMLinePositionY1 = 0x00186043
    }

    [ComImport, Guid("6D1C2E0A-3B4F-4E25-9C1D-7A0E5B9F1001"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), CoClass(typeof(DCXOBJClass))]
    public interface DCXOBJ
    {
        void openFile([MarshalAs(UnmanagedType.BStr)] string path);
        DCXELMIterator iterator();
    }

    [ComImport, Guid("6D1C2E0A-3B4F-4E25-9C1D-7A0E5B9F1002"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface DCXELMIterator
    {
        [return: MarshalAs(UnmanagedType.Bool)]
        bool AtEnd();
        DCXELM Get();
        void Next();
    }

    [ComImport, Guid("6D1C2E0A-3B4F-4E25-9C1D-7A0E5B9F1003"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface DCXOBJIterator
    {
        [return: MarshalAs(UnmanagedType.Bool)]
        bool AtEnd();
        DCXOBJ Get();
        void Next();
    }

    [ComImport, Guid("6D1C2E0A-3B4F-4E25-9C1D-7A0E5B9F1004"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface DCXELM
    {
        int Tag { get; }
        object Value { get; }
    }

    /// <summary>A DICOM object: its elements in file order. The host makes it with new DCXOBJ().</summary>
    public class DCXOBJClass : DCXOBJ
    {
        internal List<Element> Elements = new List<Element>();

        public void openFile(string path)
        {
            Elements = Part10.Read(path);
        }

        public DCXELMIterator iterator()
        {
            return (DCXELMIterator)Native.ToObject(Native.Create(Native.ElmIteratorTable, new Cursor(Elements)));
        }
    }

    /// <summary>One element: a number, a string, or for a sequence its items (List of List of Element).</summary>
    class Element
    {
        public int Tag;
        public object Value;
    }

    class Cursor
    {
        public IList Items;
        public int Position;
        public Cursor(IList items) { Items = items; }
    }

    /// <summary>Reads a DICOM Part 10 file in explicit VR little endian.</summary>
    static class Part10
    {
        const int Item = unchecked((int)0xFFFEE000), ItemEnd = unchecked((int)0xFFFEE00D), SequenceEnd = unchecked((int)0xFFFEE0DD);
        const uint Undefined = 0xFFFFFFFF;
        static readonly string[] LongLengthVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };
        // Bulk and binary data: no caller reads it, so it is skipped and its value left empty.
        static readonly string[] SkippedVRs = { "AT", "OB", "OD", "OF", "OL", "OV", "OW", "SV", "UN", "UV" };

        public static List<Element> Read(string path)
        {
            using (BinaryReader r = new BinaryReader(File.OpenRead(path), Encoding.ASCII))
            {
                r.BaseStream.Seek(128, SeekOrigin.Begin);
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "DICM")
                    throw new InvalidDataException(path + " is not a DICOM Part 10 file");
                List<Element> all = ReadElements(r, r.BaseStream.Length);
                Element syntax = all.Find(e => e.Tag == 0x00020010);
                if (syntax == null || (string)syntax.Value != "1.2.840.10008.1.2.1")
                    throw new NotSupportedException(path + ": only explicit VR little endian is read");
                // Group 0002 is the file meta information, not part of the data set.
                return all.FindAll(e => (e.Tag >> 16) != 2);
            }
        }

        static int ReadTag(BinaryReader r)
        {
            return r.ReadUInt16() << 16 | r.ReadUInt16();
        }

        static List<Element> ReadElements(BinaryReader r, long end)
        {
            List<Element> elements = new List<Element>();
            while (r.BaseStream.Position < end)
            {
                int tag = ReadTag(r);
                if (tag == ItemEnd)
                {
                    r.ReadUInt32();
                    break;
                }
                string vr = Encoding.ASCII.GetString(r.ReadBytes(2));
                uint length;
                if (Array.IndexOf(LongLengthVRs, vr) >= 0)
                {
                    r.ReadUInt16();
                    length = r.ReadUInt32();
                }
                else
                    length = r.ReadUInt16();

                Element el = new Element { Tag = tag };
                if (vr == "SQ")
                    el.Value = ReadItems(r, length == Undefined ? long.MaxValue : r.BaseStream.Position + length);
                else
                    el.Value = ToValue(vr, r.ReadBytes((int)length));
                elements.Add(el);
            }
            return elements;
        }

        static List<List<Element>> ReadItems(BinaryReader r, long end)
        {
            List<List<Element>> items = new List<List<Element>>();
            while (r.BaseStream.Position < end)
            {
                int tag = ReadTag(r);
                uint length = r.ReadUInt32();
                if (tag == SequenceEnd)
                    break;
                if (tag != Item)
                    throw new InvalidDataException("a sequence holds a tag that is no item");
                items.Add(ReadElements(r, length == Undefined ? long.MaxValue : r.BaseStream.Position + length));
            }
            return items;
        }

        // A number is its first value; a string is trimmed of its padding.
        static object ToValue(string vr, byte[] b)
        {
            if (Array.IndexOf(SkippedVRs, vr) >= 0)
                return null;
            switch (vr)
            {
                case "US": return b.Length < 2 ? null : (object)BitConverter.ToUInt16(b, 0);
                case "SS": return b.Length < 2 ? null : (object)BitConverter.ToInt16(b, 0);
                case "UL": return b.Length < 4 ? null : (object)BitConverter.ToUInt32(b, 0);
                case "SL": return b.Length < 4 ? null : (object)BitConverter.ToInt32(b, 0);
                case "FL": return b.Length < 4 ? null : (object)BitConverter.ToSingle(b, 0);
                case "FD": return b.Length < 8 ? null : (object)BitConverter.ToDouble(b, 0);
                default: return Encoding.ASCII.GetString(b).TrimEnd(' ', '\0');
            }
        }
    }

    /// <summary>
    /// Native COM objects over managed state: a block of [vtable, reference count, GCHandle of the
    /// state], the vtable holding QueryInterface, AddRef, Release and then one slot for each member
    /// of the interface in declaration order. Each slot returns an HRESULT.
    /// </summary>
    static class Native
    {
        delegate int QueryInterfaceFn(IntPtr self, ref Guid iid, out IntPtr ppv);
        delegate int SelfFn(IntPtr self);
        delegate int OutIntFn(IntPtr self, out int value);
        delegate int OutPtrFn(IntPtr self, out IntPtr value);
        delegate int PtrFn(IntPtr self, IntPtr arg);

        const int E_NOINTERFACE = unchecked((int)0x80004002), E_FAIL = unchecked((int)0x80004005);
        static readonly Guid IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        // The delegates behind the vtables must outlive every object.
        static readonly List<Delegate> Slots = new List<Delegate>();

        static readonly OutIntFn AtEnd = (IntPtr self, out int value) =>
        {
            Cursor c = State<Cursor>(self);
            value = c.Position >= c.Items.Count ? 1 : 0;
            return 0;
        };
        static readonly SelfFn Next = self => Call(() => State<Cursor>(self).Position++);

        public static readonly IntPtr ElmIteratorTable = VTable(typeof(DCXELMIterator), AtEnd,
            new OutPtrFn((IntPtr self, out IntPtr value) => Get(self, out value, item => Create(ElmTable, item))), Next);

        static readonly IntPtr ObjIteratorTable = VTable(typeof(DCXOBJIterator), AtEnd,
            new OutPtrFn((IntPtr self, out IntPtr value) => Get(self, out value,
                item => Create(ObjTable, new DCXOBJClass { Elements = (List<Element>)item }))), Next);

        static readonly IntPtr ObjTable = VTable(typeof(DCXOBJ),
            new PtrFn((self, path) => Call(() => State<DCXOBJClass>(self).openFile(Marshal.PtrToStringBSTR(path)))),
            new OutPtrFn((IntPtr self, out IntPtr value) =>
            {
                value = Create(ElmIteratorTable, new Cursor(State<DCXOBJClass>(self).Elements));
                return 0;
            }));

        static readonly IntPtr ElmTable = VTable(typeof(DCXELM),
            new OutIntFn((IntPtr self, out int value) =>
            {
                value = State<Element>(self).Tag;
                return 0;
            }),
            // An object property comes as a pointer to the caller's VARIANT; a sequence is a
            // DCXOBJIterator over its items (VT_UNKNOWN = 13).
            new PtrFn((self, variant) => Call(() =>
            {
                object v = State<Element>(self).Value;
                if (v is List<List<Element>>)
                {
                    Marshal.WriteInt16(variant, 13);
                    Marshal.WriteIntPtr(variant, 8, Create(ObjIteratorTable, new Cursor((IList)v)));
                }
                else
                    Marshal.GetNativeVariantForObject(v, variant);
            })));

        static int Get(IntPtr self, out IntPtr value, Func<object, IntPtr> wrap)
        {
            Cursor c = State<Cursor>(self);
            value = IntPtr.Zero;
            if (c.Position >= c.Items.Count)
                return E_FAIL;
            value = wrap(c.Items[c.Position]);
            return 0;
        }

        static int Call(Action action)
        {
            try
            {
                action();
                return 0;
            }
            catch (Exception)
            {
                return E_FAIL;
            }
        }

        static IntPtr VTable(Type iface, params Delegate[] members)
        {
            Guid iid = iface.GUID;
            List<Delegate> slots = new List<Delegate>
            {
                new QueryInterfaceFn((IntPtr self, ref Guid asked, out IntPtr ppv) =>
                {
                    ppv = IntPtr.Zero;
                    if (asked != iid && asked != IUnknown)
                        return E_NOINTERFACE;
                    ppv = self;
                    AddRef(self, 1);
                    return 0;
                }),
                new SelfFn(self => AddRef(self, 1)),
                new SelfFn(self => AddRef(self, -1))
            };
            slots.AddRange(members);
            Slots.AddRange(slots);
            IntPtr table = Marshal.AllocHGlobal(slots.Count * IntPtr.Size);
            for (int i = 0; i < slots.Count; i++)
                Marshal.WriteIntPtr(table, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(slots[i]));
            return table;
        }

        static int AddRef(IntPtr self, int by)
        {
            int count = Marshal.ReadInt32(self, IntPtr.Size) + by;
            Marshal.WriteInt32(self, IntPtr.Size, count);
            if (count == 0)
            {
                GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, 2 * IntPtr.Size)).Free();
                Marshal.FreeHGlobal(self);
            }
            return count;
        }

        /// <summary>A new object holding one reference, for its caller.</summary>
        public static IntPtr Create(IntPtr vtable, object state)
        {
            IntPtr self = Marshal.AllocHGlobal(3 * IntPtr.Size);
            Marshal.WriteIntPtr(self, vtable);
            Marshal.WriteIntPtr(self, IntPtr.Size, (IntPtr)1);
            Marshal.WriteIntPtr(self, 2 * IntPtr.Size, GCHandle.ToIntPtr(GCHandle.Alloc(state)));
            return self;
        }

        /// <summary>The runtime's COM wrapper for an object made by Create, which takes over its reference.</summary>
        public static object ToObject(IntPtr self)
        {
            object o = Marshal.GetObjectForIUnknown(self);
            Marshal.Release(self);
            return o;
        }

        static T State<T>(IntPtr self)
        {
            return (T)GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, 2 * IntPtr.Size)).Target;
        }
    }
}
