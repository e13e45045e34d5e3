/*
 * Declares an exception type for JSON reading and a character buffer that grows as single
 * characters are appended and returns them as a string.
 */
namespace Obbevo.Web.Core
{
	using System;

	public class JsonReaderException : Exception
	{
		public JsonReaderException()
			: base() { }
		public JsonReaderException(string message)
			: base(message) { }
		public JsonReaderException(string message, Exception innerException)
			: base(message, innerException) { }
	}

	internal class StringBuffer
	{
		private static char[] _emptyBuffer = new char[0];

		private char[] _buffer;
		private int _position;

		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		public StringBuffer()
		{
			_buffer = _emptyBuffer;
		}

		public StringBuffer(int initalSize)
		{
			_buffer = new char[initalSize];
		}

		public void Append(char value)
		{
			if (_position + 1 > _buffer.Length)
			{
				EnsureSize(1);
			}
			_buffer[_position++] = value;
		}

		public void Clear()
		{
			// Later appends start again from a fresh allocation.
			_buffer = _emptyBuffer;
			_position = 0;
		}

		private void EnsureSize(int appendLength)
		{
			// The new length is the position plus twice the appended length, so each growth adds
			// two slots: lengths go 0, 2, 4, 6.
			char[] newBuffer = new char[_position + appendLength * 2];
			Array.Copy(_buffer, newBuffer, _position);
			_buffer = newBuffer;
		}

		public override string ToString()
		{
			return new string(_buffer, 0, _position);
		}
	}
}
