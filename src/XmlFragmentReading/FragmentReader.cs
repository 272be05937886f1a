/*
 * Reads the top-level nodes of an XML fragment string, which may hold several sibling nodes, by
 * streaming it to an XmlReader inside two generated wrapper elements. ReadFragment builds a
 * FragmentReader whose WrappedTextReader serves the outer start tag, the root start tag, the
 * fragment text and the root end tag as one continuous character sequence. ReadContent moves the
 * XmlReader past the wrappers and passes it to the caller's callback at each node inside the root,
 * stopping at the root end tag. On any exception the XmlReader is dropped and the text reader is
 * reset, so the next call starts from the beginning.
 */
using System;
using System.IO;
using System.Xml;
namespace XmlFragmentReading
{
    internal sealed class FragmentReader
    {
        /// <summary>
        /// Created on the first ReadContent call and kept for later calls on the same instance. It
        /// is set back to null after a failure.
        /// </summary>
        private XmlReader reader;
        private readonly WrappedTextReader textReader;
        private static readonly XmlReaderSettings readerSettings;
        /// <summary>
        /// The xml argument is cast to string, so a non-null value of any other type throws
        /// InvalidCastException. Each call uses a new instance, so its XmlReader is always built
        /// from the start of the stream.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ReadFragment<T>(object xml,Action<XmlReader,T>readElement,T state)
        {
            FragmentReader c=new FragmentReader();
            c.ReadContent<T>((string)xml,readElement,state);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadContent<T>(string xml,Action<XmlReader,T> readElement,T state)
        {
            // The content is set before the XmlReader is created, so the reader's first Read sees
            // the whole stream.
            textReader.SetContent(xml);
            if(reader==null)
            {
                reader=XmlReader.Create(textReader,readerSettings);
            }
            try
            {
                // The callback gets the reader at depth 2 or deeper and must move it forward. The
                // loop advances the reader itself only at depths 0 and 1.
                while(!IsAtRootEnd())
                {
                    if(IsOutsideFragment())
                    {
                        reader.Read();
                    }
                    else
                    {
                        readElement.Invoke(reader,state);
                    }
                }
                // Consumes the root end tag and leaves the reader inside the outer element, which
                // is still open.
                reader.ReadEndElement();
            }
            catch
            {
                // Dropping the reader and rewinding the text reader ensures that the next call
                // does not resume from a half-read stream.
                reader.Dispose();
                reader=null;
                textReader.Reset();
                throw;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsOutsideFragment()
        {
            // Depth 0 is the outer wrapper and depth 1 is the root wrapper. Fragment nodes start
            // at depth 2.
            return reader.Depth<2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsAtRootEnd()
        {
            // Requiring the generated root name, and not just depth 1, ties the stop condition to
            // the wrapper's own end tag.
            return reader.Depth==1&&reader.NodeType==XmlNodeType.EndElement&&reader.LocalName==WrappedTextReader.rootLocalName;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FragmentReader()
        {
            RuntimeBootstrap.BootstrapHelper.Initialize();
            textReader=new WrappedTextReader();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static FragmentReader()
        {
            RuntimeBootstrap.BootstrapHelper.Initialize();
            XmlReaderSettings a=new XmlReaderSettings();
            // If the input contains a DTD, the reader throws instead of processing it.
            a.DtdProcessing=DtdProcessing.Prohibit;
            readerSettings=a;
        }
        private sealed class WrappedTextReader:TextReader
        {
            private string content;
            /// <summary>
            /// Offset into the combined sequence: outer start tag, then root start tag, then
            /// content, then root end tag.
            /// </summary>
            private int position;
            private static readonly string outerLocalName;
            internal static readonly string rootLocalName;
            private static readonly string outerStartTag;
            private static readonly string rootStartTag;
            private static readonly string rootEndTag;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void Reset()
            {
                content=null;
                position=0;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void SetContent(string a)
            {
                content=a;
                // After an earlier read, the position rewinds to just past the outer start tag.
                // Only the root start tag, the new content and the root end tag are then replayed,
                // which suits a reader that is still inside the outer element.
                if(position>0)
                {
                    position=outerStartTag.Length;
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int Read(char[] buffer,int index,int count)
            {
                if(count==0)
                {
                    return 0;
                }
                // Each CopyPart call gets the position minus the lengths of the earlier parts. For
                // example, with part lengths 10, 8 and 5 and position 12, the outer tag is skipped
                // (12 ≥ 10) and the root start tag copies from its offset 2.
                int requested=count;
                position+=CopyPart(outerStartTag,position,buffer,ref index,ref count);
                position+=CopyPart(rootStartTag,position-outerStartTag.Length,buffer,ref index,ref count);
                position+=CopyPart(content,position-outerStartTag.Length-rootStartTag.Length,buffer,ref index,ref count);
                position+=CopyPart(rootEndTag,position-outerStartTag.Length-rootStartTag.Length-content.Length,buffer,ref index,ref count);
                // Once every part is consumed, each call returns one space instead of 0. The
                // stream therefore never ends while the outer element is still open.
                if(requested==count)
                {
                    buffer[index++]=' ';
                    count-=1;
                }
                return requested-count;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private static int CopyPart(string text,int offset,char[] buffer,ref int index,ref int count)
            {
                // A negative offset means this part has not been reached yet. An offset at or past
                // the part's length means the part is already consumed.
                if(count==0||offset<0||offset>=text.Length)
                {
                    return 0;
                }
                int length=Math.Min(text.Length-offset,count);
                text.CopyTo(offset,buffer,index,length);
                index+=length;
                count-=length;
                return length;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int Read()
            {
                // Only the buffer overload of Read is supported; single-character Read and Peek
                // throw.
                throw new InvalidOperationException(ResourceStrings.StringTable.GetString(53092));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int Peek()
            {
                throw new InvalidOperationException(ResourceStrings.StringTable.GetString(53092));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public WrappedTextReader()
            {
                RuntimeBootstrap.BootstrapHelper.Initialize();
                content=null;
                position=0;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            static WrappedTextReader()
            {
                RuntimeBootstrap.BootstrapHelper.Initialize();
                // Each name joins a table string with a new GUID, so the wrapper names change on
                // each run and are unlikely to clash with names in the fragment.
                outerLocalName=ResourceStrings.StringTable.GetString(7444)+Guid.NewGuid().ToString(ResourceStrings.StringTable.GetString(53118));
                rootLocalName=ResourceStrings.StringTable.GetString(7444)+Guid.NewGuid().ToString(ResourceStrings.StringTable.GetString(53118));
                outerStartTag=ResourceStrings.StringTable.GetString(6618)+outerLocalName+ResourceStrings.StringTable.GetString(6624);
                rootStartTag=ResourceStrings.StringTable.GetString(6618)+rootLocalName+ResourceStrings.StringTable.GetString(6624);
                rootEndTag=ResourceStrings.StringTable.GetString(53124)+rootLocalName+ResourceStrings.StringTable.GetString(6624);
            }
        }
    }
}
