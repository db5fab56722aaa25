/*
 * Reads an enveloped message from a stream and reports each recipient's identity and key data
 * through IBasicEvents. DecryptStream strips an optional PEM wrapper, Base64-decodes the text if
 * needed and feeds the bytes to a ContentInfo parser through AppendData. Reading stops once the
 * parser holds a complete key bundle. ReadRecipientInfos then builds a distinguished name for each
 * recipient and reports one header per recipient.
 */
using System;
using Core;

namespace Ibe200.Database
{
	/// Cryptographically Enveloped Data Processing Class.  
	/// 
   internal class EnvelopedDataDecoder
   {
      private IBasicEvents events;
      private ContentInfo contentInfo;
      private bool useRawIdentifiers;
      /// <summary>
      /// Bytes already passed to contentInfo but not yet consumed by it. They are placed in front
      /// of the next data given to AppendData.
      /// </summary>
      private byte[] pendingData = new byte[0];
      private PemReader pemReader = new PemReader();

	   /// <summary>
	   /// Maps attribute identifiers to the short labels used in reported names. Identifiers
	   /// missing from the table appear in the name unchanged.
	   /// </summary>
	   protected internal System.Collections.Hashtable attributeNames = new System.Collections.Hashtable();
	   
      internal EnvelopedDataDecoder(IBasicEvents eventHandler)
	   {
		   events = eventHandler;
         contentInfo = new ContentInfo();
		   HashtableHelper.Put(attributeNames, "1.2.840.113549.1.9.1", "E");
		   HashtableHelper.Put(attributeNames, "2.5.4.3", "CN");
		   HashtableHelper.Put(attributeNames, "2.5.4.6", "C");
		   HashtableHelper.Put(attributeNames, "2.5.4.7", "L");
		   HashtableHelper.Put(attributeNames, "2.5.4.8", "S");
		   HashtableHelper.Put(attributeNames, "2.5.4.9", "STREET");
		   HashtableHelper.Put(attributeNames, "2.5.4.10", "O");
		   HashtableHelper.Put(attributeNames, "2.5.4.11", "OU");
		   HashtableHelper.Put(attributeNames, "2.5.4.12", "T");
		   HashtableHelper.Put(attributeNames,"2.5.4.17","PostalCode");
	   }

	   /// <summary>
	   /// When true, the algorithm is reported as its identifier string rather than a mapped cipher
	   /// name.
	   /// </summary>
	   public void SetUseRawIdentifiers(bool value)
	   {
         useRawIdentifiers = value;
	   }
	   
		/// Reads cryptographically enveloped data and reports its recipient information.
		///  
		public void DecryptStream(string name, StreamHelper stream)
		{
         // A null decoder means chunks are passed on as binary. Once a decoder is created, that
         // same instance handles every later chunk, so a Base64 group split across two reads is
         // still joined.
         Base64Decoder decoder = null;
			
			bool checkFormat = true;
         int count = 0; // length of data returned from read
			int offset = 0;
			byte[] readBuffer = new byte[4096];
			byte[] buffer;
         try
         {
            while ((count = stream.Read(readBuffer)) > 0)
            {
               buffer = readBuffer;
               offset = 0;
               // True means PemReader replaced the chunk: the data after a begin marker, held-back
               // bytes, or empty output while a marker is still incomplete.
               if (pemReader.ProcessChunk(buffer, 0, count))
               {
                  buffer = pemReader.GetOutputBuffer();
                  offset = pemReader.GetOutputOffset();
                  count = pemReader.GetOutputLength();
                  if (decoder == null)
                  {
                     // HasEndMarker returns true once the begin marker has matched, which proves
                     // the content is Base64, so the text check is skipped.
                     if (pemReader.HasEndMarker())
                     {
                        checkFormat = false;
                        decoder = new Base64Decoder();
                     }
                  }
               }
               
					// The format is checked only once, on the first chunk that gets here. Later
					// chunks reuse the decision.
					if (checkFormat)
					{
						if (SmimeDecoder.LooksLikeText(buffer, offset, count))
						{
                     decoder = new Base64Decoder();
						}
																
						checkFormat = false;
						
					}

               if (decoder != null)
               {
						buffer = decoder.Decode(buffer, offset, count);
                  count = buffer.Length;
               }
               // The consumed count is not needed here, because AppendData keeps any unconsumed
               // bytes itself.
               AppendData(buffer, 0, count);

               // The loop stops as soon as the key list is complete. If the stream ends first, the
               // method returns without raising any events.
               if (contentInfo.Content.InnerValue is EncryptedKeyBundle && ((EncryptedKeyBundle) contentInfo.Content.InnerValue).PrivateKeys.IsComplete)
					{
                  ReadRecipientInfos();
						break;
					}
            }
         }
         catch (System.IO.IOException ex)
         {
            throw new EngineException(ex);
         }
	   }

      private void ReadRecipientInfos()
	   {
		   try
		   {
			   EncryptedKeyBundle bundle = (EncryptedKeyBundle) contentInfo.Content.InnerValue;
               // Only this one content type identifier is accepted. Any other aborts before any
               // recipient is reported.
               if (!bundle.PbeParameterSet.PbeAlgorithm.Value.Equals("1.2.840.113549.1.7.1"))
               {
                  throw new EngineException(ErrorCodes.ErrorCode193, "Unrecognized encrypted content type.");
               }
			   if (bundle.PrivateKeys.GetChildCount() == 0)
					throw new EngineException(ErrorCodes.ErrorCode192, "No RecipientInfos specified!");
				
			   for (int i = 0; i < bundle.PrivateKeys.GetChildCount(); i++)
			   {
				   PrivateKeyInfo keyInfo = (PrivateKeyInfo) bundle.PrivateKeys.GetChild(i);
				   byte[] contextValue = keyInfo.ContextPrivateKeyValue.Content;
				   // Raw value as uppercase hex, using the invariant culture so the letters do not
				   // depend on the current locale.
				   System.String rawValueHex = StringUtil.ToHexString(keyInfo.RawPrivateKeyValue.RawValue.Content).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				   ObjectList rdnList = keyInfo.RawPrivateKeyValue.RawName.ParsedName.Children;
				   System.String distinguishedName = "";
				   for (int j = 0; j < rdnList.Size(); j++)
				   {
                       ObjectList attributes = ((RelativeDistinguishedNameList) rdnList.Get(j)).Children;
					   for (int k = 0; k < attributes.Size(); k++)
					   {
						   RelativeDistinguishedName attribute = (RelativeDistinguishedName) attributes.Get(k);
						   System.String attributeName = attribute.AttributeType.Value;
						   System.String attributeValue = "";
						   // Tag 30 is decoded as UTF-16BE. Tag 12 and all other tags use the
						   // default GetString.
						   if (attribute.AttributeValues.Tag == 30) // BMPString
						   {
							   attributeValue = StringUtil.GetString(attribute.AttributeValues.Content, "UTF-16BE");
						   }
						   else if (attribute.AttributeValues.Tag == 12) // UTF8String
						   {
							   attributeValue = StringUtil.GetString(attribute.AttributeValues.Content);
						   }
						   else
						   {
							   attributeValue = StringUtil.GetString(attribute.AttributeValues.Content);
						   }
						   if (HashtableHelper.Get(attributeNames, attributeName) != null)
						   {
							   attributeName = ((System.String) HashtableHelper.Get(attributeNames, attributeName));
						   }
						   // Each attribute is placed in front of the earlier ones, so the order
						   // is reversed. Reading C=x and then CN=y gives "CN=y\r\nC=x".
						   distinguishedName = attributeName + "=" + attributeValue + ((distinguishedName.Length > 0) ? ("\r\n" + distinguishedName) : distinguishedName);
						   
					   }
				   }
				   System.String algorithm = bundle.PbeParameterSet.KeyDerivation.Algorithm.Value;
				   if (!useRawIdentifiers)
				   {
					   Asn1Element parameters = bundle.PbeParameterSet.KeyDerivation.Parameters;
					   int keySize = 0;
					   // A key size is taken only from RC2 parameters. In every other case 0 is
					   // passed to the mapper.
					   if (parameters.IsPresent() && parameters is Rc2CbcParameters)
					   {
						   keySize = ((Rc2CbcParameters) parameters).GetKeySize();
					   }
					   algorithm = SmimeDecoder.MapOidToCipherName(bundle.PbeParameterSet.KeyDerivation.Algorithm.Value, keySize);
				   }
				   // Raises one event per recipient with the name, the raw value hex, the context
				   // value hex and the algorithm.
				   events.OnHeaderAdded(distinguishedName, rawValueHex, StringUtil.ToHexString(contextValue).ToUpper(System.Globalization.CultureInfo.InvariantCulture), algorithm);
			   }

		   }
		   catch (System.Exception ex)
		   {
			   System.String message = "Unable to decrypt message: get recipient info - " + EngineException.GetMessage(ex);
			   if (ex is EngineException)
			   {
				   message += " (Code " + ((EngineException) ex).GetCode() + ")";
			   }
			   // Every failure, including the EngineExceptions thrown above, is rethrown with code
			   // 192. An EngineException's own code is kept in the message text.
			   throw new DbOperationException(ErrorCodes.ErrorCode192, message);
		   }
	   }

      private int AppendData(byte[] data, int offset, int length)
      {
         byte[] combined = new byte[pendingData.Length + length];
			Array.Copy(pendingData, 0, combined, 0, pendingData.Length);
			Array.Copy(data, offset, combined, pendingData.Length, length);
         // ReadFrom returns how many bytes it used. For example, with 10 pending bytes and 4096
         // new ones, if 4000 are consumed then the other 106 are kept for the next call.
         int consumed = contentInfo.ReadFrom(combined, 0);
         pendingData = new byte[combined.Length - consumed];
			Array.Copy(combined, consumed, pendingData, 0, combined.Length - consumed);
         return consumed;
      }
   }
}
