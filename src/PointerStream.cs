/*
 * Exposes two forward-only, read-only streams: one reads bytes straight from unmanaged memory at a
 * pointer, the other caps how many bytes can be read from a wrapped stream. Each tracks its own
 * position as a count of bytes handed out, and neither supports seeking, writing or setting
 * length. After Close, reads and Position throw ObjectDisposedException, and LimitedStream also
 * closes the stream it wraps.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

public sealed class PointerStream : Stream

{
	long position;	

	bool closed; 
	
	/// <summary>
	/// Moves forward after every read, so it always holds the address of the next unread byte.
	/// </summary>
	IntPtr pointer; 
	
	/// <summary>
	/// Chooses how Increment reads the address, so that the full pointer width is kept in a 64-bit
	/// process.
	/// </summary>
	bool is64Bit;       
    [NonSerialized]
    internal string label;

	public PointerStream(IntPtr ptr)

	{

		is64Bit = IntPtr.Size == 8;

		position = 0;

		pointer = ptr;

	}



	public override bool CanRead {

		get { return true; }

	}



	public override bool CanSeek {

		get { return false; }

	}



	public override bool CanWrite {

		get { return false; }

	}



	public override long Length {

		get { throw new NotSupportedException ("Seek not supported"); }

	}



	public override long Position {

		get { 

			if( closed ) 

				throw new ObjectDisposedException ("stream", "Stream is closed");

			return position;

		}

		set { throw new NotSupportedException ("Seek not supported"); }

	}



	public override void Flush ()

	{

       

	}

	public override int Read (byte[] buffer, int offset, int count)

	{

		if (closed) 

			throw new ObjectDisposedException ("stream", "Stream is closed");

		// Copies exactly count bytes with no end check, so the return value is always count.
		Marshal.Copy (this.pointer, buffer, offset, count);



		Increment (count);

		return count;

	}





	public override int ReadByte ()

	{



		if (closed) 

			throw new ObjectDisposedException ("stream", "Stream is closed");

		var value = Marshal.ReadByte (this.pointer);

		Increment (1);

		return value;

	}



	public override long Seek (long offset, SeekOrigin origin)

	{

        

		throw new NotSupportedException ("Seek not supported");

	}



	public override void SetLength (long len)

	{

        

		throw new NotSupportedException ("Seek not supported");

	}



	public override void Write (byte[] array, int offset, int count)

	{

        

		throw new NotSupportedException ("Writing not supported");

	}



	public override void Close ()

	{

	

		closed = true;

		base.Close ();

	}



	/// <summary>
	/// Advances both the logical position and the pointer by count, e.g. pointer 0x1000 after
	/// reading 16 bytes becomes 0x1010.
	/// </summary>
	void Increment (int count)

	{

		this.position += count;

		long address;

		if (is64Bit)

			address = this.pointer.ToInt64 ();

		else

			address = this.pointer.ToInt32 ();

		this.pointer = (IntPtr)(address + count);

	}

}



public sealed class LimitedStream : Stream

{
	Stream stream; 

	long length; 
	 
	long position; 
	
	[NonSerialized]
    internal string label;
	public LimitedStream (Stream stream, long length)
	{
		this.stream = stream;
		this.length = length;
		this.position = 0;
	}

	public override bool CanRead {

		get { return true; }

	}



	public override bool CanSeek {

		get { return false; }

	}



	public override bool CanWrite {

		get { return false; }

	}



	public override long Length {

		get { return this.length; }

	}



	public override long Position {

		get { 
			if (this.stream == null)

				throw new ObjectDisposedException ("stream", "Stream is closed");

			

			return this.position;

		}

		set { throw new NotSupportedException ("Seek not supported"); }

	}



	public override void Flush ()

	{

        

	}





	public override int Read (byte[] buffer, int offset, int count)

	{

		if(this.stream == null)
			throw new ObjectDisposedException("stream", "Stream is closed");

		int toRead = count;
		// Clamps the request to the bytes left under the cap: length 10, position 8, count 5 gives
		// toRead 2.
		long remaining = length - position;
		if(remaining < toRead)
			toRead = (int)remaining;

		int retval = stream.Read(buffer, offset, toRead);
		// Adds only what the inner stream actually returned, which may be fewer than toRead.
		this.position += retval;

		return retval;

	}

	public override int ReadByte()
	{
		if((null== this.stream))
			throw new ObjectDisposedException("stream", "Stream is closed");

		// At the cap, end of stream is reported without touching the inner stream.
		if(position>=length)
			return -1;

		int value = this.stream.ReadByte();
		// Position advances only when a real byte came back.
		if(value != -1)
			this.position++;
		return value;
	}



	public override long Seek (long offset, SeekOrigin origin)

	{

        

		throw new NotSupportedException ("Seek not supported");

	}



	public override void SetLength (long len)

	{

        

		throw new NotSupportedException ("Seek not supported");

	}

	public override void Write (byte[] array, int offset, int count)

	{

       

		throw new NotSupportedException ("Writing not supported");

	}

	public override void Close ()

	{

		try {

			if (this.stream != null)

				this.stream.Close();

		} finally {

			// The finally block nulls the field even if the inner Close throws, and a null field
			// is what marks this stream closed.
			this.stream = null;

			base.Close ();

		}

	}

}
