/*
 * Keeps the selection settings for one dimension of a TM1 view and converts them to and from an
 * ESDimensionDefn. The settings are the dimension's axis (title, column or row) and how its
 * members are chosen: an explicit member list, a named subset, custom MDX or a library MDX with
 * parameters. The DimensionContext constructors and SettingsFromDefn read the defn through _Init.
 * SettingsToDefn writes the chosen kind back and clears the other kinds, so GetSelectedType will
 * derive the same kind from the defn again. Resolving a subset, MDX or library selection to member
 * names goes through the SelectionDlg.WebService calls in GetSelectedRange.
 */
using ESObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace QvTM1FormsConnector {
    /// <summary>
    /// Holds the name, parameters and MDX text of a library.
    /// </summary>
    public class MDXLibrary {
        public string Name = "";
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public string MDX = "";

        public MDXLibrary() { }

        /// <summary>
        /// Copies name, MDX text and every parameter pair into this instance's own dictionary, so
        /// later edits to either library leave the other alone; a null source leaves an empty
        /// library.
        /// </summary>
        public MDXLibrary( MDXLibrary lib ) {
            if ( lib != null ) {
                this.Name = lib.Name;
                this.MDX = lib.MDX;
                foreach ( var p in lib.Parameters ) {
                    this.Parameters.Add( p.Key, p.Value );
                }
            }
        }
    }

    /// <summary>
    /// This class holds all the settings for a single dimension, such as the dimension name, the
    /// MDX library settings, the MDX setting, and the subset setting.
    /// </summary>
    public class DimensionContext {
        public ESDimensionDefn Defn {get;private set;}
        public ColumnType ColumnType;
        /// <summary>
        /// Backing field is also passed by ref to GetSelectedRange, which can set it without going
        /// through the setter below.
        /// </summary>
        private SubsetType _SubsetType;
        public SubsetType SubsetType {
            get { return this._SubsetType; }
            set {
                // Setting the same type keeps SubsetValues; any change drops them because the
                // cached member names belong to the previous type.
                if ( this._SubsetType == value ) return;
                this.SubsetValues = null;
                this._SubsetType = value;
            }
        }
        /// <summary>
        /// Cached member names for the current SubsetType, null until filled by SetSelectedRange or
        /// a caller.
        /// </summary>
        public string[] SubsetValues;

        public int SubsetCount() {
            if ( this.SubsetValues != null ) return this.SubsetValues.Length;
            return 0;
        }

        public string Subset = "";
        public MDXLibrary Library = new MDXLibrary();
        public string MDX = "";
        /// <summary>
        /// A null Defn or a null defn name both give "", which IsValid treats as no dimension.
        /// </summary>
        public string DimName() { return ( this.Defn == null ? "" : this.Defn.Name ) ?? ""; }
        public bool IsValid() { return this.DimName() != "" && this.ColumnType != ColumnType.None && this.SubsetType != SubsetType.None; }

        /// <summary>
        /// This is a general variable that users can use to give additional info about the context.
        /// </summary>
        public object Tag = null;

        /// <summary>
        /// This is the text that shows in the 'Input:' box on the SelectionDlg.
        /// </summary>
        public string Label = "";

        /// <summary>
        /// Used only by Clone, which fills every field itself.
        /// </summary>
        private DimensionContext() { }

        /// <param name="defn">Cannot be null.</param>
        public DimensionContext(ESDimensionDefn defn) {
            // The axis is taken from the runtime type name of defn, so a defn whose class is not
            // one of the three known names gives ColumnType.None.
            ColumnType cType = DimensionContext.GetColumnType( defn );
            this._Init( defn, cType );
        }
        /// <param name="defn">Cannot be null.</param>
        public DimensionContext(ESColumnDefn defn) {
            this._Init( defn, ColumnType.Column );
        }
        /// <param name="defn">Cannot be null.</param>
        public DimensionContext(ESRowDefn defn) {
            this._Init( defn, ColumnType.Row );
        }
        /// <param name="defn">Cannot be null.</param>
        public DimensionContext(ESTitleDefn defn) {
            this._Init( defn, ColumnType.Title );
        }
        /// <summary>
        /// A null defn returns at once and leaves every default in place, so DimName() is "" and
        /// IsValid() is false.
        /// </summary>
        private void _Init( ESDimensionDefn defn, ColumnType colType ) {
            if ( defn == null ) return;
            this.Defn = defn;
            this.ColumnType = colType;
            this.Label = DimensionContext.GetSelectedLabel( defn ) ?? "";
            this.MDX = defn.MDX ?? "";
            this.Subset = defn.Subset ?? "";
            // Goes through the property setter, so a type different from the current one also
            // resets SubsetValues.
            this.SubsetType = this.GetSelectedType();

            if ( defn.Library != null ) {
                Library.Name = defn.Library.Name;
                Library.MDX = defn.Library.MDX;
                // Cleared first because _Init can run again on the same instance from
                // SettingsFromDefn; a repeated parameter name in the defn list makes
                // Dictionary.Add throw.
                Library.Parameters.Clear();
                if ( defn.Library.Parameters != null ) {
                    foreach ( var lp in defn.Library.Parameters ) {
                        Library.Parameters.Add( lp.Name, lp.Value );
                    }
                }
            }
        }

        public void SetSelectedRange() {
            // Only fills an empty cache; with _SubsetType at None the ref call also sets it to the
            // type derived from Defn.
            if ( this.SubsetValues == null || this.SubsetValues.Length < 1 ) this.SubsetValues = this.GetSelectedRange();
        }
        
        /// <summary>
        /// Defn is kept, so SettingsFromDefn can reload from it after this reset.
        /// </summary>
        public void Clear() {
            this.ColumnType = ColumnType.None;
            this.SubsetType = SubsetType.None;
            this.SubsetValues = null;
            this.Subset = "";
            this.Library = new MDXLibrary();
            this.MDX = "";
            this.Label = "";
            this.Tag = null;
        }

        /// <summary>
        /// This creates a deep clone of the object.
        /// </summary>
        public DimensionContext Clone() {
            if ( this.MDX == null ) this.MDX = "";
            if ( this.Subset == null ) this.Subset = "";
            if ( this.Label == null ) this.Label = "";
            // SubsetValues is assigned after SubsetType in this initializer because the SubsetType
            // setter on the new object can null SubsetValues; Defn and Tag are the same references
            // as in the source.
            DimensionContext rtn = new DimensionContext() {
                Defn = this.Defn,
                Label = new String( this.Label.ToCharArray() ),
                SubsetType = this.SubsetType,
                ColumnType = this.ColumnType,
                SubsetValues = this.SubsetValues == null ? null : this.SubsetValues.ToArray(),
                MDX = new string( this.MDX.ToCharArray() ),
                Library = new MDXLibrary( this.Library ),
                Subset = new string( this.Subset.ToCharArray() ),
                Tag = this.Tag
            };
            return rtn;
        }

        /// <summary>
        /// This saves all the settings from the DimensionContext object to the ESDimensionDefn object.
        /// </summary>
        public void SettingsToDefn() {
            // Each case empties the fields of the other kinds so GetSelectedType, which checks
            // Subset, MDX, Members and then Library, derives this same kind later; for example the
            // Library case sets Subset null, MDX "" and Members null so the check reaches Library.
            switch ( this.SubsetType ) {
                case SubsetType.Member:
                    this.Defn.MDX = "";
                    this.Defn.Library = null;
                    this.Defn.Subset = null;
                    // Member names come from the cache or, when it is empty, from the defn's
                    // current member list.
                    this.SetSelectedRange();
                    this.Defn.Members = new ESDimensionMemberList( this.SubsetValues );
                    break;
                case SubsetType.Subset:
                    this.Defn.MDX = "";
                    this.Defn.Library = null;
                    this.Defn.Subset = this.Subset ?? "";
                    this.Defn.Members = null;
                    break;
                case SubsetType.Library:
                    this.Defn.MDX = "";
                    this.Defn.Subset = null;
                    this.Defn.Members = null;
                    this.Defn.Library = new ESLibrary();
                    this.Defn.Library.MDX = Library.MDX ?? "";
                    this.Defn.Library.Name = Library.Name;
                    this.Defn.Library.Parameters = new List<LibraryParameter>();
                    foreach ( var p in this.Library.Parameters ) {
                        // Copies the dictionary pairs into new LibraryParameter objects so the
                        // defn does not share this context's dictionary.
                        this.Defn.Library.Parameters.Add( new LibraryParameter() { Name = p.Key, Value = p.Value } );
                    }
                    break;
                case SubsetType.MDX:
                    this.Defn.MDX = this.MDX ?? "";
                    this.Defn.Library = null;
                    this.Defn.Subset = null;
                    this.Defn.Members = null;
                    break;
            }
        }

        public void SettingsFromDefn() {
            this.Clear();
            // Re-reads the axis from the defn type instead of reusing the cleared ColumnType.
            this._Init( Defn, this.GetColumnType() );
        }

        public ColumnType GetColumnType() {
            return DimensionContext.GetColumnType( this.Defn );
        }

        public SubsetType GetSelectedType() {
            return DimensionContext.GetSelectedType( this.Defn );
        }

        public string[] GetSelectedRange() {
            // Passes the backing field by ref, so a None type is replaced by the derived type
            // without clearing SubsetValues.
            return DimensionContext.GetSelectedRange( this.Defn, ref this._SubsetType );
        }

        public string GetSelectedLabel() {
            return DimensionContext.GetSelectedLabel( this.Defn );
        }


        public static ColumnType GetColumnType( ESDimensionDefn defn ) {
            ColumnType rtn = ColumnType.None;
            if ( defn != null ) {
                // Matching is on the exact type name, so a null defn or any other name falls
                // through to None.
                switch ( defn.GetType().Name ) {
                    case "ESTitleDefn":
                        rtn = ColumnType.Title;
                        break;
                    case "ESColumnDefn":
                        rtn = ColumnType.Column;
                        break;
                    case "ESRowDefn":
                        rtn = ColumnType.Row;
                        break;
                }
            }
            return rtn;
        }


        /// <summary>
        /// Gets the label to be shown in SelectionDlg based on the contents of the defn object.
        /// </summary>
        public static string GetSelectedLabel( ESDimensionDefn defn ) {
            if ( defn != null ) {
                // Uses the same precedence as GetSelectedType; with three members the label is
                // "[Member]: Multiple", with one it is "[Member]: " plus that member.
                switch ( DimensionContext.GetSelectedType( defn ) ) {
                    case SubsetType.Member:
                    case SubsetType.Consolidation:
                        return "[Member]: " + ( defn.Members.Count > 1 ? "Multiple" : defn.Members[0] );
                    case SubsetType.Subset:
                        return "[Subset]: " + defn.Subset;
                    case SubsetType.MDX:
                        return "[Custom MDX]";
                    case SubsetType.Library:
                        return "[Library MDX]: " + defn.Library.Name;
                    default:
                        return "[None]";
                }
            }
            return "[None]";
        }

        /// <summary>
        /// Gets all the members for the dimension definition of type 'subsetType'.  If 'subsetType'
        /// is 'SubsetType.None' then subsetType is set to the return value of
        /// 'DimensionContext.GetSelectedType( defn: ESDimensionDefn )'.
        /// </summary>
        public static string[] GetSelectedRange( ESDimensionDefn defn, ref SubsetType subsetType ) {
            // Only a None type is replaced; any other value passed in is used as given even if the
            // defn holds a different kind.
            if ( defn == null ) return null;
            if ( subsetType == SubsetType.None ) subsetType = DimensionContext.GetSelectedType( defn );
            try {
                switch ( subsetType ) {
                    default:
                        return null;
                    case SubsetType.Member:
                        return defn.Members.ToArray();
                    case SubsetType.Subset:
                        // Subset, MDX and Library cases ask the web service to resolve members;
                        // each member gives its Name, or its ID when Name is null.
                        ESObjects.ESSubset subset = SelectionDlg.WebService.SubsetByDefnGet( defn );
                        if ( subset == null ) return null;
                        return subset.Members.Select( x => ( x.Name ?? x.ID ) ).ToArray();
                    case SubsetType.MDX:
                        if ( String.IsNullOrEmpty( defn.MDX ) ) return null;
                        {
                            // BreakHierarchy from the defn is passed along with the dimension name
                            // and MDX text.
                            ESObjects.ESSubset mdxSubset = SelectionDlg.WebService.DimensionMembersByMDXGet( defn.Name, defn.MDX, defn.BreakHierarchy );
                            if ( mdxSubset == null ) return null;
                            return mdxSubset.Members.Select( x => ( x.Name ?? x.ID ) ).ToArray();
                        }
                    case SubsetType.Library:
                        // A library with empty MDX yields null without calling the service.
                        if ( String.IsNullOrEmpty( defn.Library.MDX ) ) return null;
                        {
                            ESObjects.ESSubset libSubset = SelectionDlg.WebService.DimensionMembersByLibraryGet( defn );
                            if ( libSubset == null ) return null;
                            return libSubset.Members.Select( x => ( x.Name ?? x.ID ) ).ToArray();
                        }
                }
            } catch ( Exception ) { }
            return null;
        }
        /// <summary>
        /// Convenience overload that always derives the type from the defn and discards it
        /// afterwards.
        /// </summary>
        public static string[] GetSelectedRange( ESDimensionDefn defn ) {
            SubsetType subsetType = DimensionContext.GetSelectedType( defn );
            return DimensionContext.GetSelectedRange( defn, ref subsetType );
        }

        /// <summary>
        /// Derives the SubsetType value depending on which member variables of the defn object are used.
        /// </summary>
        public static SubsetType GetSelectedType( ESDimensionDefn defn ) {
            if ( defn != null ) {
                // Precedence is Subset, then MDX, then Members, then Library; a defn with both a
                // subset name and MDX text counts as Subset.
                if ( !String.IsNullOrEmpty( defn.Subset ) ) {
                    return SubsetType.Subset;
                } else if ( !String.IsNullOrEmpty( defn.MDX ) ) {
                    return SubsetType.MDX;
                } else if ( defn.Members != null && defn.Members.Count > 0 ) {
                    return SubsetType.Member;
                } else if ( defn.Library != null && !String.IsNullOrEmpty( defn.Library.MDX ) ) {
                    return SubsetType.Library;
                }
            }
            return SubsetType.None;
        }
    }
}
