namespace ESExportService.ServiceReference1 {
    
    
    /// <summary>
    /// An enumeration of the types of TM1 Objects
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TM1ObjectType", Namespace="http://schemas.datacontract.org/2004/07/ESResponses")]
    public enum TM1ObjectType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        View = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Process = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Subset = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Chore = 4,
    }
}
