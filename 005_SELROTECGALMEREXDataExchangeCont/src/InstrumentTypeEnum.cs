namespace SELROTEC.GALMEREX.DataExchange.Contracts
{
  /// <summary>
  /// Defines the different kinds of instruments.
  /// The textual representation of the enum value is used in 
  /// the data that is sent via the Data Exchange service.
  ///
  /// !!!Do not change the textual representation it is a part of the public 
  ///    contract of the Data Exchange service.!!!
  /// </summary>
  [System.Runtime.Serialization.DataContractAttribute(Namespace = ContractsNamespace.Namespace)]
  public enum InstrumentTypeEnum
  {
    /// <summary>
    /// Each member is sent by its name, so renaming one breaks the contract even when its number
    /// stays the same.
    /// </summary>
    [System.Runtime.Serialization.EnumMember]
    Macbeth = 1,
    [System.Runtime.Serialization.EnumMember]
    BykMac = 2,
    [System.Runtime.Serialization.EnumMember]
    BykMacI = 3,
    [System.Runtime.Serialization.EnumMember]
    DC600 = 4,
    [System.Runtime.Serialization.EnumMember]
    DC800 = 5,
    [System.Runtime.Serialization.EnumMember]
    TeleFlash = 6,
    [System.Runtime.Serialization.EnumMember]
    DC1000 = 7
  }
}
