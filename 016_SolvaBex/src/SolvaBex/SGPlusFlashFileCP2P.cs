/*
 * Loads a flash image through SGPlusFlashFile and repackages it as an IFlashFile. Header fields
 * and the checksum are copied across. All blocks are laid into one contiguous byte array that
 * starts filled with 0xFF, alongside a matching array of address, offset and length descriptors.
 * All loading happens in the constructor, and afterwards the object only exposes the copied values
 * through getters whose setters are private.
 */
namespace SolvaBex
{
	#region References
	using System;

	using CPComm;
	using CPComm.Flashload;

	using Definitions;

	using DDCore;

	using Interfaces;

	using Util;
	#endregion
	
	public class SGPlusFlashFileCP2P : IFlashFile
	{
		#region Properties (8) 

		public DateTime ReleaseDate
		{
			get
			{
				return m_releaseDate;
			}

			private set
			{
				m_releaseDate = value;
			}
		}

		public byte ReleaseDateVersion
		{
			get
			{
				return m_releaseDateVersion;
			}

			private set
			{
				m_releaseDateVersion = value;
			}
		}

		public byte[] CompatibleHardwareRevisions
		{
			get
			{
				return m_compatibleHardwareRevisions;
			}

			private set
			{
				m_compatibleHardwareRevisions = value;
			}
		}

		public byte[] CompatibleHardwareTypes
		{
			get
			{
				return m_compatibleHardwareTypes;
			}

			private set
			{
				m_compatibleHardwareTypes = value;
			}
		}

		public byte ApplicationType
		{
			get
			{
				return m_applicationType;
			}

			private set
			{
				m_applicationType = value;
			}
		}

		public uint ApplicationChecksum
		{
			get
			{
				return m_applicationChecksum;
			}

			private set
			{
				m_applicationChecksum = value;
			}
		}

		public byte[] Data
		{
			get
			{
				return m_data;
			}

			private set
			{
				m_data = value;
			}
		}

		public DataBlock[] Blocks
		{
			get
			{
				return m_blocks;
			}

			private set
			{
				m_blocks = value;
			}
		}
		#endregion Properties 

		#region Constructors (1) 

		public SGPlusFlashFileCP2P
		 ( ProgressReporter pr
		 , string path
		 )
		{
			LegacyLoad( pr, path );
		}
		#endregion Constructors 

		#region Methods (2) 

		/// <summary>
		/// The source SGPlusFlashFile is disposed when the using block ends, so every value kept
		/// must be taken out inside it.
		/// </summary>
		private void LegacyLoad( ProgressReporter pr, string path )
		{
			using ( SGPlusFlashFile ff = new SGPlusFlashFile( pr, path ) )
			{
				ReleaseDate = ff.FileHeader.m_releaseDate;
				ReleaseDateVersion = ff.FileHeader.m_releaseDateVersion;
				CompatibleHardwareRevisions = ff.FileHeader.CompatibleHardwareRevisions;
				CompatibleHardwareTypes = ff.FileHeader.CompatibleHardwareTypes;
				ApplicationType = ff.FileHeader.ApplicationType;
				ApplicationChecksum = ff.CheckSum;

				// The size of Data comes from where the last block ends, so the blocks are
				// expected in ascending offset order and at least one must exist. For example, a
				// last block at offset 0x3000 with length 0x800 gives 0x3800 bytes.
				SGPlusFlashFile.DataBlock lastDataBlock = ff.DataBlocks[ ff.DataBlocks.Count - 1 ];
				int dataSize = lastDataBlock.Offset + lastDataBlock.Length;

				// Only block ranges are copied over, so any gaps between blocks keep the 0xFF
				// fill.
				Data = CreateArray( dataSize, 0xFF );
				Blocks = new CPComm.Flashload.DataBlock[ ff.DataBlocks.Count ];
				
				int blockNumber = 0;

				foreach ( SGPlusFlashFile.DataBlock block in ff.DataBlocks )
				{
					uint blockAddress = block.Address;
					int offset = block.Offset;
					int length = block.Length;

					// Each descriptor sits at the same index as its source block.
					Blocks[ blockNumber++ ] = new CPComm.Flashload.DataBlock( blockAddress, offset, length );

					// Source and destination use the same offset, so each block's own Data array
					// is indexed by whole-image position and must hold at least offset plus length
					// bytes.
					Array.Copy( block.Data, offset, Data, offset, length );
				}
			}
		}

		/// <summary>
		/// Fills the array by counting size down to zero; a size of zero returns an empty array.
		/// </summary>
		private byte[] CreateArray( int size, byte initialValue )
		{
			byte[] array = new byte[ size ];

			while ( --size >= 0 )
			{
				array[ size ] = initialValue;
			}

			return array;
		}
		#endregion Methods 

		#region Fields (8) 

		private DateTime m_releaseDate;
		private byte m_releaseDateVersion;
		private byte[] m_compatibleHardwareRevisions;
		private byte[] m_compatibleHardwareTypes;
		private byte m_applicationType;
		private uint m_applicationChecksum;
		private byte[] m_data;
		private DataBlock[] m_blocks;
		#endregion Fields 
	}
}
