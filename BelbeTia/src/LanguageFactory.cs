/*
 * Fills localizable string properties, on language classes and on view models, with text from the
 * current language in SettingsHub.Language, falling back to DefaultValueAttribute or
 * GermanAttribute values declared on the language class. A lookup tries the plain key first and
 * then the prefixed key; the German attribute wins only when the current culture name is "de".
 * LocalizeVMField applies a value at once and subscribes to SettingsHub.CurrentLanguageChanged so
 * the value is reapplied on each language switch. OverWriteLanguageFile rebuilds a lang file from
 * the attribute values, reading the existing file's metadata through ExtractLanguageFileInfo,
 * which deserializes the XML and lifts metadata out of the special entries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml;
using System.ComponentModel;
using System.IO;
using AbFlexTrans;
using AlbeLix;

	
namespace BelbeTia
{
	public class LanguageFactory 
	{
		public static bool storeReferenceForSerialization = false;

		private const string AbCoreNamespacePrefix = "AbCore.";
	
		
		// ReSharper disable UnusedMethodReturnValue.Local
		private static string[] GetPropertyNamesFromType(Type T)
		{
			PropertyInfo[] properties = T.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			int len = properties.Length;

			string[] propertyNames = new string[len];
			for (int i = 0; i < len; i++)
			{
				propertyNames[i] = properties[i].Name;
			}

			return propertyNames;
		}
		// ReSharper restore UnusedMethodReturnValue.Local




		public static void FillInstance(Type T, object instanceOfThisTypeToGetFilled, string prefixNamespace)
		{
			// Every writable string property of T is overwritten, either with language text, with
			// an attribute default, or with an empty string when neither exists.
			string[] propertyNames = GetPropertyNamesFromType(T);
			Fill(T, propertyNames, prefixNamespace, instanceOfThisTypeToGetFilled);
		}

		private static void Fill(Type T, string[] propertyNames, string prefixNamespace, object instanceToGetFilled)
		{
			string currentname = string.Empty;
			try
			{
				foreach (string propertyName in propertyNames)
				{
					// Holds the property being processed so the catch block can still apply the
					// attribute fallback to it; it is reset after each fully handled property.
					currentname = propertyName;
					PropertyInfo property = T.GetProperty(currentname);
					if (property.PropertyType == typeof(String))
					{
						if (property.GetSetMethod() != null)
						{
							if (currentname=="UpdateIsAvailable") 
							{
								SettingsHub.log();
								
							}
							string textFromDefaultLang = string.Empty;
							// With no language loaded the text stays empty, so every property goes
							// to the attribute fallback below.
							if(SettingsHub.Language != null) {
							   textFromDefaultLang = SettingsHub.Language.GetEntry(currentname);
							   if (string.IsNullOrEmpty(textFromDefaultLang)) {
							   	   // The second lookup concatenates without a separator, e.g.
							   	   // prefix "AbCore." and property "Ok" give the key "AbCore.Ok".
							   	   textFromDefaultLang = SettingsHub.Language.GetEntry(prefixNamespace + currentname);
							   }
							}
							// The value is written before the fallback check, so a property that
							// ends up without any default still holds an empty string rather than
							// its previous value.
							property.SetValue(instanceToGetFilled, textFromDefaultLang, null);
							if (string.IsNullOrEmpty(textFromDefaultLang))
							{
								object[] defaultValueAttributes = T.GetProperty(currentname).GetCustomAttributes(typeof(DefaultValueAttribute), false);
								object[] germanAttributes = T.GetProperty(currentname).GetCustomAttributes(typeof(GermanAttribute), false);

								// A property with neither attribute is logged and left empty;
								// continue skips the reset of currentname, which the next
								// iteration overwrites anyway.
								if (defaultValueAttributes.Length == 0 && germanAttributes.Length == 0)
								{
									SettingsHub.log(string.Format("PROPERTY {0} NOT SET AND DOESN'T HAVE ANY ATTRIBUTE DEFAULTS!", currentname));
									continue;
								}

								ExecutePropertySetterViaReflection(T, currentname, instanceToGetFilled);
							}
							currentname = string.Empty;
						}
					}
				}
			}
			catch (NullReferenceException ex)
			{
				SettingsHub.log("The value Settings.DevelopmentPath might not be set correctly,");
				SettingsHub.log(" or you have a string not defined in your default.lang file, or via an Attribute");
				SettingsHub.log(ex.Message);
				SettingsHub.log(ex.StackTrace);

				ExecutePropertySetterViaReflection(T, currentname, instanceToGetFilled);
			}
		}


		public static bool IsGerman()
		{
			// Compares the whole lowercased culture name, so only a stored name of exactly "de" in
			// any letter case counts, not for example "de-DE".
			return (!string.IsNullOrEmpty(GetLanguageShortLettersLowercase()) &&
					GetLanguageShortLettersLowercase() == "de");
		}

		public static bool IsEnglish()
		{
			return (!string.IsNullOrEmpty(GetLanguageShortLettersLowercase()) &&
					GetLanguageShortLettersLowercase() == "en");
		}


        
        public static string GetLanguageShortLettersLowercase()
        {
            // Null when no language is loaded or it has no culture name, which makes IsGerman and
            // IsEnglish return false.
            if (SettingsHub.Language == null || SettingsHub.Language.LanguageCultureName == null) { return null; }

            return SettingsHub.Language.LanguageCultureName.ToLower();
        }

       


		
		private static void ExecutePropertySetterViaReflection(Type T, string propertyName, object instanceToGetFilled)
		{
			// Attributes are used only when exactly one of a kind is present; zero leaves that
			// candidate empty.
			object[] defaultValueAttributes = T.GetProperty(propertyName).GetCustomAttributes(typeof(DefaultValueAttribute), false);
			object[] germanAttributes = T.GetProperty(propertyName).GetCustomAttributes(typeof(GermanAttribute), false);
			string setOnthisValueString = string.Empty;
			string setOnthisGermanValueString = string.Empty;

			if (defaultValueAttributes.Length == 1)
			{
				DefaultValueAttribute defaultValueAttribute = (DefaultValueAttribute) defaultValueAttributes[0];
				setOnthisValueString = defaultValueAttribute != null ? (string) defaultValueAttribute.Value : string.Empty;
			}
			if (germanAttributes.Length == 1)
			{
				GermanAttribute germanAttribute = (GermanAttribute) germanAttributes[0];
				setOnthisGermanValueString = germanAttribute != null ? germanAttribute.Value : setOnthisValueString;
			}
            // Example: German "Abbrechen" and default "Cancel" give "Abbrechen" under culture
            // "de", "Cancel" under "en", and "Cancel" under "de" when the German attribute is
            // missing.
            string realValueToSetString =  IsGerman() && !String.IsNullOrEmpty(setOnthisGermanValueString) ? setOnthisGermanValueString : setOnthisValueString;
			// An empty result leaves the property unchanged, so it keeps the empty string Fill
			// wrote.
			if (!string.IsNullOrEmpty(realValueToSetString))
			{
				SettingsHub.log(string.Format("PROPERTY {0} NOT SET! Replacing with DefaultValue {1}", propertyName, realValueToSetString));
				T.GetProperty(propertyName).SetValue(instanceToGetFilled, realValueToSetString, null);
			}
		}


        /// <summary>
        /// Das übergebene ViewModel ist vermutlich eine implementation von INotifyPropertyChanged
        /// </summary>
        /// <param name="viewModel">Das ViewModel (INotifyPropertyChanged)</param>
        public static void LocalizeVMFields(INotifyPropertyChanged viewModel, Type languageClassType, Dictionary<string, string> viewModelPropertyNameVsLanguageKeys)
        {
            // Stays null when the language class has no namespace, which lets GetLocalization fall
            // back to the class's Prefix constant.
            string abcoreNamespaceOrNull = null;
            string T_namespace = languageClassType.Namespace;
            if (!string.IsNullOrEmpty(T_namespace))
            {
                if (T_namespace.Contains("."))
                    throw new ApplicationException("Namespace of the target class should not contain a '.'");
                // No dot is appended, so namespace "Main" yields the prefix "AbCore.Main" and key
                // "Ok" is then looked up as "AbCore.MainOk".
                abcoreNamespaceOrNull = AbCoreNamespacePrefix + languageClassType.Namespace; // e.g. AbCore.AbCore
            }

            foreach (var keyVP in viewModelPropertyNameVsLanguageKeys)
            {
                LocalizeVMField(viewModel, languageClassType, keyVP.Key, keyVP.Value, abcoreNamespaceOrNull);
            }

            
        }

        /// <param name="viewModel">The ViewModel (INotifyPropertyChanged)</param>
        /// <param name="abcoreNamespace">E.G. AbCore.AbCore.Namespace - can be null</param>
        public static void LocalizeVMField(INotifyPropertyChanged viewModel, Type languageClassType, string viewModelPropertyName, string languageKey, string abcoreNamespace = null)
        {
            // Each call adds another handler to the static event and none is removed here, so the
            // handler keeps the view model referenced and calling this twice for one property
            // registers it twice.
            localizeProperty(viewModel, viewModelPropertyName, languageKey, languageClassType, abcoreNamespace);


            SettingsHub.CurrentLanguageChanged += (d, e) =>
                 {
                    localizeProperty(viewModel, viewModelPropertyName, languageKey, languageClassType, abcoreNamespace);
                     /* Wenn sich die Sprache ändert -> Binding aktualisieren */
            };
        }


        public static PropertyChangingEventHandler fieldChanges { get; set; }


       

        /// <param name="viewModel">The ViewModel (INotifyPropertyChanged)</param>
        /// <param name="abcoreNamespace">E.G. AbCore.AbCore.Namespace - can be null</param>
        private static void localizeProperty(INotifyPropertyChanged viewModel, string viewModelPropertyName, string languageKey, Type languageClassType, string abcoreNamespace)
        {
            // An empty abcoreNamespace makes GetLocalization use the Prefix constant of the
            // language class instead.
            string localization = LanguageFactory.GetLocalization(languageClassType, languageKey, abcoreNamespace);

            if (string.IsNullOrEmpty(localization))
            {
                // The lookup result is still written below even when empty, so a missing key
                // clears the bound text.
                SettingsHub.log("No localization found for key " + languageKey + " (Namespace: " + abcoreNamespace + ")");
            }

            PropertyInfo pi = viewModel.GetType().GetProperty(viewModelPropertyName);
            // Setting only on a changed value avoids calling the setter when the language switch
            // leaves this text unchanged.
            if ((string)pi.GetValue(viewModel, BindingFlags.Public, null, null, System.Globalization.CultureInfo.InvariantCulture) != localization)
            {
                pi.SetValue(viewModel, localization, null);
            }
        }
        


        /// <summary>
		/// Writes the Fields and the Atttribute values of T to a new lang file to targetFilePath.
		/// T can be one of AbCore, Main, Tempo...
		/// </summary>
		/// <param name="languageType">AbCore, Main, BrailleIO, Tempo</param>
		public static void OverWriteLanguageFile(Type languageType, string languageFilePath, string targetFilePath = null, bool preserveEntriesFromFile = false)
		{
			// For each writable string property it takes the GermanAttribute value if the file's
			// culture is "de", otherwise the DefaultValueAttribute value; properties without that
			// attribute are left out.
			string[] propertyNames = GetPropertyNamesFromType(languageType);
		
			// ExtractLanguageFileInfo returns null for a file without entries, and the culture
			// check below needs the result.
			var originalLanguageFile = ExtractLanguageFileInfo ( new FileInfo(languageFilePath));
			var attributeEntries = new Dictionary<string, string>();			
			int changedEntries = 0;
			
			foreach (string name in propertyNames)
			{
				if (languageType.GetProperty(name)!=null  && languageType.GetProperty(name).PropertyType == typeof (string))
				{
					if (languageType.GetProperty(name).GetSetMethod() != null)
					{
						object[] defaultValueAttributes = null;
						if (originalLanguageFile.LanguageCultureName == "de")
						{
							defaultValueAttributes = languageType.GetProperty(name).GetCustomAttributes(typeof (GermanAttribute), false);
						}
						else
						{
							defaultValueAttributes = languageType.GetProperty(name).GetCustomAttributes(typeof (DefaultValueAttribute), false);
						}
						

                        // The old entry only feeds the changed-entries count; it does not decide
                        // what is written.
                        string oldEntry = originalLanguageFile.GetEntry(name);
                        
						if (defaultValueAttributes.Length == 1)
						{
							if (originalLanguageFile.LanguageCultureName != "de")
							{
								var valueFromAttrib = (string) ((DefaultValueAttribute) defaultValueAttributes[0]).Value;
								if (oldEntry != valueFromAttrib)
								{
									changedEntries++;										
								}
								// Property names of one type are unique, so Add cannot meet a
								// duplicate key.
								attributeEntries.Add(name, valueFromAttrib);	
							}
							else
							{
								var valueFromAttrib =				 ((GermanAttribute)defaultValueAttributes[0]).Value;
                                if (oldEntry != valueFromAttrib)
                                {
                                    changedEntries++;
                                }
                                attributeEntries.Add(name, valueFromAttrib);	
							}
						}
					}
				}
			}

			if (targetFilePath == null)
			{
				targetFilePath = languageFilePath;
			}

			// When no property carries the relevant attribute nothing is written, but the count is
			// still logged.
			if(attributeEntries.Count > 0)
			{
                LanguageInfo newLanguageFile = null;
                // Preserving reloads the file and merges attribute values into it, so entries with
                // no matching attribute survive.
                if (preserveEntriesFromFile)
                {
                    newLanguageFile = AbFlexTrans.AbFlexTrans.LoadFromFile(languageFilePath);
                    foreach (KeyValuePair<string, string > one in attributeEntries)
                    {
                        // Keys ending in "immutable" or "nochange", in any case, are written only
                        // if the file has no value for them yet; all other keys are overwritten
                        // with the attribute value.
                        if (one.Key.ToLower().EndsWith("immutable") || one.Key.ToLower().EndsWith("nochange"))
                        {
                            if (string.IsNullOrEmpty(newLanguageFile.GetEntry(one.Key))) // #IMMUTABLE
                            {
                                newLanguageFile.Entries[one.Key] = one.Value;
                            }
                        }
                        else
                        {
                            newLanguageFile.Entries[one.Key] = one.Value;
                        }
                       


                    }
                }
                else
                {
                    // Without preserving, the new file holds only the attribute entries plus
                    // metadata copied from the original.
                    newLanguageFile = new LanguageInfo();

                    newLanguageFile.LanguageName = originalLanguageFile.LanguageName;
                    // Example: an original file at version 3 is written as version 4.
                    newLanguageFile.Version = originalLanguageFile.Version + 1; // VERSION ++
                    newLanguageFile.DateOfTranslation = DateTime.Now;
                    newLanguageFile.Program = originalLanguageFile.Program;
                    newLanguageFile.TranslatedForProgramVersion = originalLanguageFile.TranslatedForProgramVersion;

                    newLanguageFile.Translators = originalLanguageFile.Translators;

                    foreach (KeyValuePair<string, string> one in attributeEntries)
                    {
                        newLanguageFile.Entries.Add(one.Key, one.Value);
                    }
                }
                AbFlexTrans.AbFlexTrans.WriteToFile(newLanguageFile, targetFilePath);
			}
			SettingsHub.log("Entires changed: " + changedEntries.ToString());
		}

		

		
		// ReSharper disable ConvertToConstant.Local

		private static void writeAttributeValuesToLangFile(Dictionary<string, string> attributeEntries, LanguageInfo originalLanguageFile)
		{
			string originalLanguagePath = originalLanguageFile.FilePath;
			if (attributeEntries.Count > 0)
			{
				if (File.Exists(originalLanguagePath))
				{
					LanguageInfo info = AbFlexTrans.AbFlexTrans.LoadFromFile(originalLanguagePath);
					foreach (var one in attributeEntries)
					{
                        // Same merge rule as OverWriteLanguageFile: keys ending in "immutable" or
                        // "nochange" only fill an empty entry, all others are overwritten.
                        if (one.Key.ToLower().EndsWith("immutable") || one.Key.ToLower().EndsWith("nochange")) 
                        {
                            if (string.IsNullOrEmpty(info.GetEntry(one.Key))) // #IMMUTABLE
                            {
                                info.Entries[one.Key] = one.Value;
                            }
                        }
                        else
                        {
                            info.Entries[one.Key] = one.Value;
                        }
                    }

					// The relative path resolves against the process's current working directory,
					// not against the source file's folder.
					var languageFilePath = ("../../default.lang"); 
					AbFlexTrans.AbFlexTrans.WriteToFile(info, languageFilePath);
				}
			}
		}

		public static LanguageInfo ExtractLanguageFileInfo(FileInfo info)
		{
			XmlSerializer serializer = new XmlSerializer ( typeof ( LanguageInfo ) );
			
			StreamReader s_reader = info.OpenText();
			// DTD processing is prohibited and no resolver is set, so a file carrying a DTD fails
			// to parse and no external resources are fetched.
			XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
			LanguageInfo LangInfo;
			try
			{
				LangInfo = serializer.Deserialize(XmlReader.Create(s_reader, readerSettings)) as LanguageInfo;
			}
			finally
			{
				// Closing in finally releases the file even when deserialization throws.
				s_reader.Close();
			}
			
			LangInfo.FileName = info.Name;
			// FilePath receives the directory only; the file name is kept separately in FileName.
			LangInfo.FilePath = info.DirectoryName;
			
			Dictionary<string, string> Entries = LangInfo.Entries;
			if ( Entries == null ) { return null; }
			LangInfo.BackupLanguage = null;
			LangInfo.DateOfTranslation = DateTime.Now;
			// The Dictionary indexer throws KeyNotFoundException when any of these five metadata
			// entries is missing.
			LangInfo.LanguageCultureName = Entries["AbFlexTrans.SpecialInfo.Language.Culture.Name"];
			LangInfo.LanguageName = Entries["AbFlexTrans.SpecialInfo.Language.Name"];
			LangInfo.LanguageSubcultureName = Entries["AbFlexTrans.SpecialInfo.Language.Subculture.Name"];
			LangInfo.Program = Entries["AbFlexTrans.SpecialInfo.Language.Program"];
			LangInfo.TranslatedForProgramVersion = Entries["AbFlexTrans.SpecialInfo.Language.Program.Version"];
			
			// A missing or non-numeric version entry falls back to version 1.
			try 
			{ LangInfo.Version = int.Parse(Entries["AbFlexTrans.SpecialInfo.Language.Version"]); }
			catch(Exception) { LangInfo.Version = 1; }
			
			// Translator slots 1 to 5 are read in order, trimmed, and blank ones skipped, e.g.
			// values " A " and "   " yield the single name "A".
			List<string> Translators = new List<string>();
			string Translator = null;
			if(Entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator1"))
			{
						Translator = Entries["AbFlexTrans.SpecialInfo.Translator1"];
						if((Translator != null)&&(0 < Translator.Trim().Length)) 
						{ Translators.Add(Translator.Trim()); }
			}
			if(Entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator2"))
			{
						Translator = Entries["AbFlexTrans.SpecialInfo.Translator2"];
						if((Translator != null)&&(0 < Translator.Trim().Length)) 
						{ Translators.Add(Translator.Trim()); }
			}
			if(Entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator3"))
			{
						Translator = Entries["AbFlexTrans.SpecialInfo.Translator3"];
						if((Translator != null)&&(0 < Translator.Trim().Length)) 
						{ Translators.Add(Translator.Trim()); }
			}
			if(Entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator4"))
			{
						Translator = Entries["AbFlexTrans.SpecialInfo.Translator4"];
						if((Translator != null)&&(0 < Translator.Trim().Length)) 
						{ Translators.Add(Translator.Trim()); }
			}
			if(Entries.ContainsKey("AbFlexTrans.SpecialInfo.Translator5"))
			{
						Translator = Entries["AbFlexTrans.SpecialInfo.Translator5"];
						if((Translator != null)&&(0 < Translator.Trim().Length)) 
						{ Translators.Add(Translator.Trim()); }
			}
			
			LangInfo.Translators = Translators.ToArray();
			return LangInfo;
		}
        // ReSharper restore ConvertToConstant.Local



        /// <summary>
       /// Returns the localized entry for the specified property in the Type T (AbCore, Main, ...)  .
       /// </summary>
       
        public static string GetLocalization(Type T, string propertyName, string prefixNamespace = "")
        {
            string foundSingleLanguageEntry = null;

            // An explicit prefix wins; otherwise the value of a constant field named Prefix on T
            // is used, if T has one.
            if (T != null && string.IsNullOrEmpty(prefixNamespace))
            {
                FieldInfo fiprefix = T.GetField("Prefix");

                if (fiprefix != null)
                {
                    object constantValue = fiprefix.GetRawConstantValue();
                    if (constantValue != null)
                        prefixNamespace = constantValue.ToString();
                }
            }

            if (SettingsHub.Language != null)
            {
                // The plain key is tried first and the prefixed key only when it gives nothing,
                // matching the order in Fill.
                foundSingleLanguageEntry = SettingsHub.Language.GetEntry(propertyName);
                if (string.IsNullOrEmpty(foundSingleLanguageEntry))
                        {
                            foundSingleLanguageEntry = SettingsHub.Language.GetEntry(prefixNamespace + propertyName);
                        }
            }
            if (!string.IsNullOrEmpty(foundSingleLanguageEntry))
            {
                return foundSingleLanguageEntry;
            }

            // Without a type there are no attributes to fall back on, so a missing entry yields
            // null.
            if (T == null)
            {
                return null;
            }

            PropertyInfo property = T.GetProperty(propertyName);
            if (property == null)
            {
                return null;
            }

            if (property.PropertyType != typeof(String))
            {
                return null; // SEE DOCUMENTATION :) Only Stings... E.G. no Keys (enum)
            }

            object[] defaultValueAttributes = T.GetProperty(propertyName).GetCustomAttributes(typeof(DefaultValueAttribute), false);
            object[] germanAttributes = T.GetProperty(propertyName).GetCustomAttributes(typeof(GermanAttribute), false);


            string foundDefaultValue  = null;
            string foundGermanDefaultValue = null;
           
            // FIND THE GERMAN VALUE
            if (germanAttributes.Length > 0)
            {
                GermanAttribute germanAttribute = (GermanAttribute)germanAttributes[0];
                if (germanAttribute.Value != null)
                {
                    foundGermanDefaultValue = germanAttribute.Value;
                }
            }
            // FIND THE BASIC VALUE
            if (defaultValueAttributes.Length > 0)
            {
                DefaultValueAttribute defaultValueAttribute = (DefaultValueAttribute)defaultValueAttributes[0];
                if (defaultValueAttribute.Value != null)
                {
                    foundDefaultValue = (string)defaultValueAttribute.Value;
                }
            }
            // The German value is preferred only under culture "de" and when non-empty; otherwise
            // the default value is returned, which may be null when no DefaultValueAttribute
            // exists.
            if (IsGerman() && !String.IsNullOrEmpty(foundGermanDefaultValue) )
            {
                return foundGermanDefaultValue;
            }
            else
            {
                return foundDefaultValue;
            }
        }
		
    }
}
