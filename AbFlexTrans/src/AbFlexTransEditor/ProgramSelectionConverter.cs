/*
 * Offers a closed drop-down list holding a single program name for a string property in a
 * TypeDescriptor-based editor, using the same StringConverter pattern as the language list.
 */
namespace AbFlexTransEditor {
    using System.ComponentModel;

    internal class ProgramSelectionConverter: StringConverter {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
            return true;
      }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
          return new StandardValuesCollection(new string[] { "WinOpta" });
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
            return true;
        }
    }
}
