/*
 * Works out which Visual C++ runtime redistributables are present. It turns a fixed table of
 * registry-probe definitions into VcRedistChecker objects and uses DriverScanner's installed names
 * and installation records as a second source. DetectRedistributables, through RebuildCheckerList,
 * fills the static detectedCheckers list, which IsProductInstalled, IsInstalledOrSuperseded and
 * WriteReport then read, so the registry-based answers need a constructed detector and a
 * DetectRedistributables call first. The list and the MessageWritten event are static, so every
 * instance and every static query share the latest scan. IsInstalledOrSuperseded adds rules for
 * later service packs, updates and newer years on top of IsProductInstalled, which falls back to
 * IsListedByScanner when no checker qualifies, while IsVersionInstalled reads only the scanner's
 * installation records.
 */
using System;
using System.Collections;
using Microsoft.Win32;

/// <summary>
/// Instances keep no detection state of their own. The constructor and RebuildCheckerList write
/// static fields, so constructing a second detector, or rescanning with it, replaces the list that
/// the first detector and all static queries see.
/// </summary>
public class VcRedistDetector : DetectorBase
{
	/// <summary>
	/// Signature for MessageWritten subscribers. The sender is the detector instance whose Write
	/// helper produced the message, because RaiseMessage passes this.
	/// </summary>
	public delegate void MessageHandler(object sender, LogMessage message);

	/// <summary>
	/// Holds the checkers whose package loaded in the latest scan, keyed by consecutive ints from 0
	/// in definition-table order. SortedList enumerates keys in ascending order, so every reader
	/// walks the checkers in table order. It stays null until the first detector is constructed,
	/// and static callers such as IsProductInstalled must handle that.
	/// </summary>
	private static SortedList detectedCheckers;
	private static VcRedistDetector instance = null;
	/// <summary>
	/// Static switch read only by DetectRedistributables. Setting it to false suppresses the start
	/// line for every instance, and the rest of the scan runs unchanged.
	/// </summary>
	public static bool AnnounceDetection = true;
	/// <summary>
	/// This evaluates to Vc2015X86. Any Product whose integer value is below it is never matched
	/// against the scanner's installed names or installations.
	/// </summary>
	private static int firstScannedProduct = Math.Min((int)Product.Vc2015X64, (int)Product.Vc2015X86);

	/// <summary>
	/// Static, so subscribers receive lines written by any detector instance. RaiseMessage delivers
	/// each line with the writing instance as sender.
	/// </summary>
	public static event MessageHandler MessageWritten;

	/// <summary>
	/// Write-only property. The constructor assigns through it, so the static instance field holds
	/// the most recently constructed detector.
	/// </summary>
	private static VcRedistDetector Instance
	{
		set { instance = value; }
	}

	/// <summary>
	/// Each ProductDefinition pairs a Product with two probe arrays, and the whole definition is
	/// passed to VcRedistChecker.TryLoadPackage. The first array, null in the two Vc2005 entries,
	/// names values such as DisplayName, DisplayVersion or ProductName; the second gives each probe
	/// a leading integer. Several products repeat across entries, for example Vc2008Sp1X86,
	/// Vc2015X86 and Vc2015X64. Each entry becomes a separate checker, and IsProductInstalled
	/// accepts a match from any of them. No entry names a Vc2019 or Vc2022 product. The closing
	/// null element is skipped by RebuildCheckerList's null check.
	/// </summary>
	private ProductDefinition[] definitions = new ProductDefinition[]
	{
		new ProductDefinition(	Product.Vc2005X64, null,
								new RegistryProbe[] {	new RegistryProbe(12, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\B25099274A207264182F8181ADD555D0", null) }),

		new ProductDefinition(	Product.Vc2005X86, null,
								new RegistryProbe[] {	new RegistryProbe(12, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\84b9c17023c712640acaf308593282f8", null) }),

		new ProductDefinition(	Product.Vc2008X86,
								new RegistryProbe[] {	new RegistryProbe(0, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{FF66E9F6-83E7-3A3E-AF14-8DE9A809A6A4}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\6F9E66FF7E38E3A3FA41D89E8A906A4A", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\6F9E66FF7E38E3A3FA41D89E8A906A4A", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\6F9E66FF7E38E3A3FA41D89E8A906A4A\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{FF66E9F6-83E7-3A3E-AF14-8DE9A809A6A4}", null) }),

		new ProductDefinition(	Product.Vc2008X64,
								new RegistryProbe[] {	new RegistryProbe(0, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{350AA351-21FA-3270-8B7A-835434E766AD}", "DisplayName"),
														new RegistryProbe(0, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{350AA351-21FA-3270-8B7A-835434E766AD}", "DisplayVersion") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\153AA053AF120723B8A73845437E66DA", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\153AA053AF120723B8A73845437E66DA", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\153AA053AF120723B8A73845437E66DA\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{350AA351-21FA-3270-8B7A-835434E766AD}", null) }),

		new ProductDefinition(	Product.Vc2008X86,
								new RegistryProbe[] {	new RegistryProbe(0, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{E503B4BF-F7BB-3D5F-8BC8-F694B1CFF942}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\FB4B305EBB7FF5D3B88C6F491BFC9F24", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\FB4B305EBB7FF5D3B88C6F491BFC9F24", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\FB4B305EBB7FF5D3B88C6F491BFC9F24\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{E503B4BF-F7BB-3D5F-8BC8-F694B1CFF942}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3C3D696B-0DB7-3C6D-A356-3DB8CE541918}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(4, Registry.ClassesRoot, @"Installer\Products\B696D3C37BD0D6C33A65D38BEC459181", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3C3D696B-0DB7-3C6D-A356-3DB8CE541918}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2008Sp1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{9A25302D-30C0-39D9-BD6F-21E6EC160475}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\D20352A90C039D93DBF6126ECE614057", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\D20352A90C039D93DBF6126ECE614057", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\D20352A90C039D93DBF6126ECE614057\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{9A25302D-30C0-39D9-BD6F-21E6EC160475}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1F1C2DFC-2D24-3E06-BCB8-725134ADF989}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\CFD2C1F142D260E3CB8B271543DA9F98", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\CFD2C1F142D260E3CB8B271543DA9F98", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\CFD2C1F142D260E3CB8B271543DA9F98\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1F1C2DFC-2D24-3E06-BCB8-725134ADF989}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{002D9D5E-29BA-3E6D-9BC4-3D7D6DBC735C}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\E5D9D200AB92D6E3B94CD3D7D6CB37C5", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\E5D9D200AB92D6E3B94CD3D7D6CB37C5", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\E5D9D200AB92D6E3B94CD3D7D6CB37C5\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{002D9D5E-29BA-3E6D-9BC4-3D7D6DBC735C}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1A772F15-B3FE-381A-BD29-82A78096B720}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\51F277A1EF3BA183DB92287A08697B02", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\51F277A1EF3BA183DB92287A08697B02", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\51F277A1EF3BA183DB92287A08697B02\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1A772F15-B3FE-381A-BD29-82A78096B720}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{B7E38540-E355-3503-AFD7-635B2F2F76E1}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\04583E7B553E3053FA7D36B5F2F2671E", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\04583E7B553E3053FA7D36B5F2F2671E", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\04583E7B553E3053FA7D36B5F2F2671E\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{B7E38540-E355-3503-AFD7-635B2F2F76E1}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{86CE85E6-DBAC-3FFD-B977-E4B79F83C909}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\6E58EC68CABDDFF39B774E7BF9389C90", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\6E58EC68CABDDFF39B774E7BF9389C90", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\6E58EC68CABDDFF39B774E7BF9389C90\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{86CE85E6-DBAC-3FFD-B977-E4B79F83C909}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{9BE518E6-ECC6-35A9-88E4-87755C07200F}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\6E815EB96CCE9A53884E7857C57002F0", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\6E815EB96CCE9A53884E7857C57002F0", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\6E815EB96CCE9A53884E7857C57002F0\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{9BE518E6-ECC6-35A9-88E4-87755C07200F}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\EFEE0228DC83E77358593193D847A0EC\InstallProperties", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\EFEE0228DC83E77358593193D847A0EC\InstallProperties", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{8220EEFE-38CD-377E-8595-13398D740ACE}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{8220EEFE-38CD-377E-8595-13398D740ACE}", "DisplayName"),
														new RegistryProbe(Registry.ClassesRoot, @"Installer\Products\EFEE0228DC83E77358593193D847A0EC", "ProductName"),
														new RegistryProbe(Registry.LocalMachine, @"Software\Classes\Installer\Products\EFEE0228DC83E77358593193D847A0EC", "ProductName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Products\EFEE0228DC83E77358593193D847A0EC", null),
														new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry64, @"Installer\Products\EFEE0228DC83E77358593193D847A0EC", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry32, @"Software\Classes\Installer\Products\EFEE0228DC83E77358593193D847A0EC", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\EFEE0228DC83E77358593193D847A0EC", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\EFEE0228DC83E77358593193D847A0EC\InstallProperties", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\EFEE0228DC83E77358593193D847A0EC\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{8220EEFE-38CD-377E-8595-13398D740ACE}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{8220EEFE-38CD-377E-8595-13398D740ACE}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.ClassesRoot, @"Installer\Products\1007C6B46D7C017319E3B52CF3EC196E", "ProductName"),
														new RegistryProbe(Registry.LocalMachine, @"Software\Classes\Installer\Products\1007C6B46D7C017319E3B52CF3EC196E", "ProductName"),
														new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\1007C6B46D7C017319E3B52CF3EC196E\InstallProperties", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{4B6C7001-C7D6-3710-913E-5BC23FCE91E6}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Products\1007C6B46D7C017319E3B52CF3EC196E", null),
														new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry64, @"Installer\Products\1007C6B46D7C017319E3B52CF3EC196E", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry32, @"Software\Classes\Installer\Products\1007C6B46D7C017319E3B52CF3EC196E", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\1007C6B46D7C017319E3B52CF3EC196E", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\1007C6B46D7C017319E3B52CF3EC196E\InstallProperties", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\1007C6B46D7C017319E3B52CF3EC196E\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{4B6C7001-C7D6-3710-913E-5BC23FCE91E6}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{4B6C7001-C7D6-3710-913E-5BC23FCE91E6}", null) }),

		new ProductDefinition(	Product.Vc2008Sp1X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D\InstallProperties", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D\InstallProperties", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{5FCE6D76-F5DC-37AB-B2B8-22AB8CEDB1D4}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{5FCE6D76-F5DC-37AB-B2B8-22AB8CEDB1D4}", "DisplayName"),
														new RegistryProbe(Registry.ClassesRoot, @"Installer\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D", "ProductName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D", "ProductName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Classes\Installer\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D", "ProductName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D", null),
														new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry64, @"Installer\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry32, @"Software\Classes\Installer\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D\InstallProperties", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\67D6ECF5CD5FBA732B8B22BAC8DE1B4D\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{5FCE6D76-F5DC-37AB-B2B8-22AB8CEDB1D4}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{5FCE6D76-F5DC-37AB-B2B8-22AB8CEDB1D4}", null) }),

		new ProductDefinition(	Product.Vc2010X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{196BB40D-1578-3D01-B289-BEFC77A11A1E}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\D04BB691875110D32B98EBCF771AA1E1", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\D04BB691875110D32B98EBCF771AA1E1", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\D04BB691875110D32B98EBCF771AA1E1\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{196BB40D-1578-3D01-B289-BEFC77A11A1E}", null) }),

		new ProductDefinition(	Product.Vc2010X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Products\C173E5AD3336A8D3394AF65D2BB0CCE6", "ProductName"),
														new RegistryProbe(Registry.ClassesRoot, RegistryView.Registry64, @"Installer\Products\C173E5AD3336A8D3394AF65D2BB0CCE6", "ProductName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\C173E5AD3336A8D3394AF65D2BB0CCE6", "ProductName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\C173E5AD3336A8D3394AF65D2BB0CCE6\InstallProperties", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{DA5E371C-6333-3D8A-93A4-6FD5B20BCC6E}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Products\C173E5AD3336A8D3394AF65D2BB0CCE6", null),
														new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry64, @"Installer\Products\C173E5AD3336A8D3394AF65D2BB0CCE6", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry32, @"Software\Classes\Installer\Products\C173E5AD3336A8D3394AF65D2BB0CCE6", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\C173E5AD3336A8D3394AF65D2BB0CCE6", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\C173E5AD3336A8D3394AF65D2BB0CCE6\InstallProperties", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\C173E5AD3336A8D3394AF65D2BB0CCE6\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{DA5E371C-6333-3D8A-93A4-6FD5B20BCC6E}", null) }),

		new ProductDefinition(	Product.Vc2010Other,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{58D8485F-FEB8-32AB-9A3D-6AD6C6E78F40}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\F5848D858BEFBA23A9D3A66D6C7EF804", null),
														new RegistryProbe(2, Registry.LocalMachine, @"Software\Classes\Installer\Products\F5848D858BEFBA23A9D3A66D6C7EF804", null),
														new RegistryProbe(4, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\F5848D858BEFBA23A9D3A66D6C7EF804\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{58D8485F-FEB8-32AB-9A3D-6AD6C6E78F40}", null) }),

		new ProductDefinition(	Product.Vc2010Sp1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{F0C3E5D1-1ADE-321E-8167-68EF0DE699A5}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{F0C3E5D1-1ADE-321E-8167-68EF0DE699A5}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Products\1D5E3C0FEDA1E123187686FED06E995A", null),
														new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry64, @"Installer\Products\1D5E3C0FEDA1E123187686FED06E995A", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry32, @"Software\Classes\Installer\Products\1D5E3C0FEDA1E123187686FED06E995A", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\1D5E3C0FEDA1E123187686FED06E995A", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\1D5E3C0FEDA1E123187686FED06E995A\InstallProperties", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\1D5E3C0FEDA1E123187686FED06E995A\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{F0C3E5D1-1ADE-321E-8167-68EF0DE699A5}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{F0C3E5D1-1ADE-321E-8167-68EF0DE699A5}", null) }),

		new ProductDefinition(	Product.Vc2010Sp1X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1D8E6291-B0D5-35EC-8441-6616F567A0F7}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1D8E6291-B0D5-35EC-8441-6616F567A0F7}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1D8E6291-B0D5-35EC-8441-6616F567A0F7}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1D8E6291-B0D5-35EC-8441-6616F567A0F7}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\1926E8D15D0BCE53481466615F760A7F", "ProductName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Classes\Installer\Products\1926E8D15D0BCE53481466615F760A7F", "ProductName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Products\1926E8D15D0BCE53481466615F760A7F", null),
														new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry64, @"Installer\Products\1926E8D15D0BCE53481466615F760A7F", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry32, @"Software\Classes\Installer\Products\1926E8D15D0BCE53481466615F760A7F", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\1926E8D15D0BCE53481466615F760A7F", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\1926E8D15D0BCE53481466615F760A7F\InstallProperties", null),
														new RegistryProbe(4, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\1926E8D15D0BCE53481466615F760A7F\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1D8E6291-B0D5-35EC-8441-6616F567A0F7}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1D8E6291-B0D5-35EC-8441-6616F567A0F7}", null) }),

		new ProductDefinition(	Product.Vc2012X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.ClassesRoot, @"Installer\Dependencies\{22154f09-719a-4619-bb71-5b3356999fbf}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{22154f09-719a-4619-bb71-5b3356999fbf}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Dependencies\{22154f09-719a-4619-bb71-5b3356999fbf}", null),
														new RegistryProbe(6, Registry.LocalMachine, @"SOFTWARE\Classes\Installer\Dependencies\{22154f09-719a-4619-bb71-5b3356999fbf}", null),
														new RegistryProbe(8, Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{22154f09-719a-4619-bb71-5b3356999fbf}", null) }),

		new ProductDefinition(	Product.Vc2012X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Dependencies\{15134cb0-b767-4960-a911-f2d16ae54797}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{15134cb0-b767-4960-a911-f2d16ae54797}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Dependencies\{15134cb0-b767-4960-a911-f2d16ae54797}", null),
														new RegistryProbe(6, Registry.LocalMachine, RegistryView.Registry32, @"Software\Classes\Installer\Dependencies\{15134cb0-b767-4960-a911-f2d16ae54797}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{15134cb0-b767-4960-a911-f2d16ae54797}", null) }),

		new ProductDefinition(	Product.Vc2012Update1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{E824E81C-80A4-3DFF-B5F9-4842A9FF5F7F}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\C18E428E4A08FFD35B9F84249AFFF5F7", null),
														new RegistryProbe(2, Registry.LocalMachine, @"SOFTWARE\Classes\Installer\Products\C18E428E4A08FFD35B9F84249AFFF5F7", null),
														new RegistryProbe(4, Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\C18E428E4A08FFD35B9F84249AFFF5F7\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{E824E81C-80A4-3DFF-B5F9-4842A9FF5F7F}", null) }),

		new ProductDefinition(	Product.Vc2012Update1X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{6C772996-BFF3-3C8C-860B-B3D48FF05D65}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Products\699277C63FFBC8C368B03B4DF80FD556", null),
														new RegistryProbe(2, Registry.LocalMachine, @"SOFTWARE\Classes\Installer\Products\699277C63FFBC8C368B03B4DF80FD556", null),
														new RegistryProbe(4, Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\699277C63FFBC8C368B03B4DF80FD556\InstallProperties", null),
														new RegistryProbe(8, Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{6C772996-BFF3-3C8C-860B-B3D48FF05D65}", null) }),

		new ProductDefinition(	Product.Vc2012Update1X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\F90E4FA5B9C5FAA37B1345D4D38C12DD", "ProductName") },
								new RegistryProbe[] {	new RegistryProbe(4, Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Products\F90E4FA5B9C5FAA37B1345D4D38C12DD", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\F90E4FA5B9C5FAA37B1345D4D38C12DD", null),
														new RegistryProbe(16, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\F90E4FA5B9C5FAA37B1345D4D38C12DD\InstallProperties", null),
														new RegistryProbe(32, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{5AF4E09F-5C9B-3AAF-B731-544D3DC821DD}", null) }),

		new ProductDefinition(	Product.Vc2012Update1X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\4DFB82C37C09831378FE14D81CE65989", "ProductName") },
								new RegistryProbe[] {	new RegistryProbe(4, Registry.ClassesRoot, RegistryView.Registry32, @"Installer\Products\4DFB82C37C09831378FE14D81CE65989", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"Software\Classes\Installer\Products\4DFB82C37C09831378FE14D81CE65989", null),
														new RegistryProbe(16, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\4DFB82C37C09831378FE14D81CE65989\InstallProperties", null),
														new RegistryProbe(32, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3C28BFD4-90C7-3138-87EF-418DC16E9598}", null) }),

		new ProductDefinition(	Product.Vc2012Update3X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{95716cce-fc71-413f-8ad5-56c2892d4b3a}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{95716cce-fc71-413f-8ad5-56c2892d4b3a}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Dependencies\{95716cce-fc71-413f-8ad5-56c2892d4b3a}", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Classes\Installer\Dependencies\{95716cce-fc71-413f-8ad5-56c2892d4b3a}", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Classes\Installer\Dependencies\{95716cce-fc71-413f-8ad5-56c2892d4b3a}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{95716cce-fc71-413f-8ad5-56c2892d4b3a}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{95716cce-fc71-413f-8ad5-56c2892d4b3a}", null) }),

		new ProductDefinition(	Product.Vc2012Update3X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{a1909659-0a08-4554-8af1-2175904903a1}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{a1909659-0a08-4554-8af1-2175904903a1}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(1, Registry.ClassesRoot, @"Installer\Dependencies\{a1909659-0a08-4554-8af1-2175904903a1}", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Classes\Installer\Dependencies\{a1909659-0a08-4554-8af1-2175904903a1}", null),
														new RegistryProbe(2, Registry.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Classes\Installer\Dependencies\{a1909659-0a08-4554-8af1-2175904903a1}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{a1909659-0a08-4554-8af1-2175904903a1}", null),
														new RegistryProbe(8, Registry.LocalMachine, RegistryView.Registry64, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{a1909659-0a08-4554-8af1-2175904903a1}", null) }),

		new ProductDefinition(	Product.Vc2012Update4X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{33d1fd90-4274-48a1-9bc1-97e33d9c2d6f}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{33d1fd90-4274-48a1-9bc1-97e33d9c2d6f}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{33d1fd90-4274-48a1-9bc1-97e33d9c2d6f}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{33d1fd90-4274-48a1-9bc1-97e33d9c2d6f}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2012Update4X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ca67548a-5ebe-413a-b50c-4b9ceb6d66c6}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ca67548a-5ebe-413a-b50c-4b9ceb6d66c6}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ca67548a-5ebe-413a-b50c-4b9ceb6d66c6}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{ca67548a-5ebe-413a-b50c-4b9ceb6d66c6}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2013X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{ce085a78-074e-4823-8dc1-8a721b94b76d}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{ce085a78-074e-4823-8dc1-8a721b94b76d}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{ce085a78-074e-4823-8dc1-8a721b94b76d}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{ce085a78-074e-4823-8dc1-8a721b94b76d}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2013X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{7f51bdb9-ee21-49ee-94d6-90afc321780e}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{7f51bdb9-ee21-49ee-94d6-90afc321780e}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{7f51bdb9-ee21-49ee-94d6-90afc321780e}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{7f51bdb9-ee21-49ee-94d6-90afc321780e}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{7f51bdb9-ee21-49ee-94d6-90afc321780e}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{7f51bdb9-ee21-49ee-94d6-90afc321780e}", "DisplayName"),
														new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{7f51bdb9-ee21-49ee-94d6-90afc321780e}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{7f51bdb9-ee21-49ee-94d6-90afc321780e}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2013X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f65db027-aff3-4070-886a-0d87064aabb1}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f65db027-aff3-4070-886a-0d87064aabb1}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f65db027-aff3-4070-886a-0d87064aabb1}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f65db027-aff3-4070-886a-0d87064aabb1}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2013X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{050d4fc8-5d48-4b8f-8972-47c82c46020f}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{050d4fc8-5d48-4b8f-8972-47c82c46020f}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{050d4fc8-5d48-4b8f-8972-47c82c46020f}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{050d4fc8-5d48-4b8f-8972-47c82c46020f}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{050d4fc8-5d48-4b8f-8972-47c82c46020f}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{050d4fc8-5d48-4b8f-8972-47c82c46020f}", "DisplayName"),
														new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{050d4fc8-5d48-4b8f-8972-47c82c46020f}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{050d4fc8-5d48-4b8f-8972-47c82c46020f}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{74d0e5db-b326-4dae-a6b2-445b9de1836e}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{74d0e5db-b326-4dae-a6b2-445b9de1836e}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{74d0e5db-b326-4dae-a6b2-445b9de1836e}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{74d0e5db-b326-4dae-a6b2-445b9de1836e}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e46eca4f-393b-40df-9f49-076faf788d83}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e46eca4f-393b-40df-9f49-076faf788d83}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e46eca4f-393b-40df-9f49-076faf788d83}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e46eca4f-393b-40df-9f49-076faf788d83}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e46eca4f-393b-40df-9f49-076faf788d83}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e46eca4f-393b-40df-9f49-076faf788d83}", "DisplayName"),
														new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e46eca4f-393b-40df-9f49-076faf788d83}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e46eca4f-393b-40df-9f49-076faf788d83}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{23daf363-3020-4059-b3ae-dc4ad39fed19}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{23daf363-3020-4059-b3ae-dc4ad39fed19}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{23daf363-3020-4059-b3ae-dc4ad39fed19}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{23daf363-3020-4059-b3ae-dc4ad39fed19}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3ee5e5bb-b7cc-4556-8861-a00a82977d6c}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3ee5e5bb-b7cc-4556-8861-a00a82977d6c}", "DisplayName"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3ee5e5bb-b7cc-4556-8861-a00a82977d6c}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3ee5e5bb-b7cc-4556-8861-a00a82977d6c}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3ee5e5bb-b7cc-4556-8861-a00a82977d6c}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3ee5e5bb-b7cc-4556-8861-a00a82977d6c}", "DisplayName"),
														new RegistryProbe(3, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3ee5e5bb-b7cc-4556-8861-a00a82977d6c}", "DisplayVersion"),
														new RegistryProbe(12, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{3ee5e5bb-b7cc-4556-8861-a00a82977d6c}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{2e085fd2-a3e4-4b39-8e10-6b8d35f55244}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{2e085fd2-a3e4-4b39-8e10-6b8d35f55244}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{2e085fd2-a3e4-4b39-8e10-6b8d35f55244}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{2e085fd2-a3e4-4b39-8e10-6b8d35f55244}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{dab68466-3a7d-41a8-a5cf-415e3ff8ef71}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{dab68466-3a7d-41a8-a5cf-415e3ff8ef71}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{dab68466-3a7d-41a8-a5cf-415e3ff8ef71}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{dab68466-3a7d-41a8-a5cf-415e3ff8ef71}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{206898cc-4b41-4d98-ac28-9f9ae57f91fe}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{206898cc-4b41-4d98-ac28-9f9ae57f91fe}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{206898cc-4b41-4d98-ac28-9f9ae57f91fe}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{206898cc-4b41-4d98-ac28-9f9ae57f91fe}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{2cbcedbb-f38c-48a3-a3e1-6c6fd821a7f4}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{2cbcedbb-f38c-48a3-a3e1-6c6fd821a7f4}", "DisplayVersion") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{2cbcedbb-f38c-48a3-a3e1-6c6fd821a7f4}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{2cbcedbb-f38c-48a3-a3e1-6c6fd821a7f4}", "DisplayVersion") }),

		new ProductDefinition(	Product.Vc2015X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f144e08f-9cbe-4f09-9a8c-f2b858b7ee7f}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f144e08f-9cbe-4f09-9a8c-f2b858b7ee7f}", "DisplayVersion") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f144e08f-9cbe-4f09-9a8c-f2b858b7ee7f}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f144e08f-9cbe-4f09-9a8c-f2b858b7ee7f}", "DisplayVersion") }),

		new ProductDefinition(	Product.Vc2015X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{462f63a8-6347-4894-a1b3-dbfe3a4c981d}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{462f63a8-6347-4894-a1b3-dbfe3a4c981d}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{462f63a8-6347-4894-a1b3-dbfe3a4c981d}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{462f63a8-6347-4894-a1b3-dbfe3a4c981d}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{323dad84-0974-4d90-a1c1-e006c7fdbb7d}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{323dad84-0974-4d90-a1c1-e006c7fdbb7d}", "DisplayVersion") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{323dad84-0974-4d90-a1c1-e006c7fdbb7d}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{323dad84-0974-4d90-a1c1-e006c7fdbb7d}", "DisplayVersion") }),

		new ProductDefinition(	Product.Vc2015X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e2803110-78b3-4664-a479-3611a381656a}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e2803110-78b3-4664-a479-3611a381656a}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e2803110-78b3-4664-a479-3611a381656a}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e2803110-78b3-4664-a479-3611a381656a}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2015X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{d992c12e-cab2-426f-bde3-fb8c53950b0d}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{d992c12e-cab2-426f-bde3-fb8c53950b0d}", "DisplayVersion") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{d992c12e-cab2-426f-bde3-fb8c53950b0d}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{d992c12e-cab2-426f-bde3-fb8c53950b0d}", "DisplayVersion") }),

		new ProductDefinition(	Product.Vc2017X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{c239cea1-d49e-4e16-8e87-8c055765f7ec}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{c239cea1-d49e-4e16-8e87-8c055765f7ec}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{c239cea1-d49e-4e16-8e87-8c055765f7ec}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{c239cea1-d49e-4e16-8e87-8c055765f7ec}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2017X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f1e7e313-06df-4c56-96a9-99fdfd149c51}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f1e7e313-06df-4c56-96a9-99fdfd149c51}", "DisplayVersion") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f1e7e313-06df-4c56-96a9-99fdfd149c51}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{f1e7e313-06df-4c56-96a9-99fdfd149c51}", "DisplayVersion") }),

		new ProductDefinition(	Product.Vc2017X86,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{58b3beca-b999-4f6f-a48c-81681136a620}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{58b3beca-b999-4f6f-a48c-81681136a620}", "DisplayName") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{58b3beca-b999-4f6f-a48c-81681136a620}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{58b3beca-b999-4f6f-a48c-81681136a620}", "DisplayName") }),

		new ProductDefinition(	Product.Vc2017X64,
								new RegistryProbe[] {	new RegistryProbe(Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e9d78d68-c26c-4da7-9158-99355d8ef3ad}", "DisplayVersion"),
														new RegistryProbe(Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e9d78d68-c26c-4da7-9158-99355d8ef3ad}", "DisplayVersion") },
								new RegistryProbe[] {	new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry32, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e9d78d68-c26c-4da7-9158-99355d8ef3ad}", "DisplayVersion"),
														new RegistryProbe(15, Registry.LocalMachine, RegistryView.Registry64, @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{e9d78d68-c26c-4da7-9158-99355d8ef3ad}", "DisplayVersion") }),

		null
	};

	/// <summary>
	/// Starts every detector with an empty shared list. Queries made between construction and
	/// DetectRedistributables therefore see no checkers and rely on the scanner fallback alone.
	/// </summary>
	public VcRedistDetector()
	{
		// Replaces the static list rather than clearing it. The capacity of 20 is only an initial
		// size; SortedList grows past it when more packages load.
		detectedCheckers = new SortedList(20);
		// Records this detector in the static instance field through the write-only property.
		Instance = this;
	}

	/// <summary>
	/// Logs the start line when enabled, then rebuilds the list of detected packages. Call this
	/// before IsInstalledOrSuperseded, IsProductInstalled or WriteReport, or they will see an empty
	/// or stale list.
	/// </summary>
	public void DetectRedistributables()
	{
		// The static flag is read on every call, so a change made between scans takes effect at
		// the next DetectRedistributables.
		if (AnnounceDetection)
			WriteLine("Detecting Visual C++ Redistributables...");

		// Within the rebuild only the Add call is guarded. An exception from TryLoadPackage or
		// Refresh propagates out of this method and leaves detectedCheckers holding only the
		// checkers stored before it.
		RebuildCheckerList();
	}

	/// <summary>
	/// Runs one detection pass over the definition table. Each non-null definition gets a fresh
	/// VcRedistChecker, and only checkers whose TryLoadPackage returns true are refreshed and
	/// stored. Keys count stored checkers, not table positions: if both Vc2005 entries fail to load
	/// and the first Vc2008X86 entry loads, that checker gets key 0. Checkers from the previous
	/// pass are dropped with the old list and are not reused.
	/// </summary>
	private void RebuildCheckerList()
	{
		// Next key to hand out. It advances only after a checker has passed TryLoadPackage, so the
		// stored keys run 0, 1, 2 and so on without gaps.
		int	nextKey = 0;

		// Builds a fresh list before probing, so entries from an earlier scan never mix with this
		// one. Static readers that run during the pass see the new list as it fills.
		detectedCheckers = new SortedList(20);

		// Walks the table in declaration order. That order becomes key order, and so the order in
		// which WriteReport closes checkers and IsProductInstalled tests them.
		foreach (ProductDefinition definition in definitions)
		{
			// Skips the closing null element of the table and any other null entry.
			if (definition == null)
				continue;

			// A new checker is created per definition, so two definitions for the same product
			// produce two independent checkers.
			VcRedistChecker checker = new VcRedistChecker();
			// A definition whose package does not load leaves no trace: no key is consumed and
			// nothing is stored.
			if (!checker.TryLoadPackage(definition))
				continue;

			// Refresh is called once on each stored checker, before it is added. No other code in
			// this class calls it, so a checker's state stays as this pass left it until the next
			// DetectRedistributables.
			checker.Refresh();

			// The list was emptied at the start of this pass and nextKey only grows, so the key is
			// always new here. Any exception from Add is swallowed so that one package cannot stop
			// the scan of the rest.
			try
			{
				if (!detectedCheckers.Contains(nextKey))
					detectedCheckers.Add(nextKey, checker);
			}
			catch
			{
			}

			// Runs after the try, so even if Add threw, the key is not reused for the next
			// checker.
			nextKey += 1;
		}
	}

	/// <summary>
	/// Empty. It changes no field, so the detected list stays as the last scan left it; only the
	/// constructor and RebuildCheckerList replace that list.
	/// </summary>
	public void ResetState()
	{
	}

	/// <summary>
	/// Writes a blank line and an emphasized section header, then closes every stored checker. When
	/// DriverScanner reports installed names, it writes a second emphasized header followed by one
	/// indented line per name. Checkers stay in detectedCheckers after Close, so later
	/// IsProductInstalled calls still enumerate them.
	/// </summary>
	public void WriteReport()
	{
		WriteBlankLine();
		// The header is written before the null check, so it appears even when no scan list
		// exists.
		WriteLine("Microsoft Visual C++ Redistributables", true);

		// With no list the method ends here, so the scanner-name section is skipped as well, even
		// if DriverScanner has names.
		if (detectedCheckers == null)
			return;

		// This loop writes nothing itself. It calls Close on each stored checker in ascending key
		// order, which is definition-table order.
		foreach (DictionaryEntry entry in detectedCheckers)
		{
			// Each Close has its own try, so an exception from one checker, or a failed cast,
			// still lets the remaining checkers be closed.
			try
			{
				// SortedList stores values as object, so each one is cast back before Close.
				VcRedistChecker checker = (VcRedistChecker)entry.Value;
				if (checker != null)
					checker.Close();
			}
			catch
			{
			}
		}

		// GetInstalledNames is called separately for the null test, the count test and the loop,
		// so the section reflects whatever each call returns. Null or an empty collection ends the
		// report after the first section.
		if (DriverScanner.GetInstalledNames() == null || DriverScanner.GetInstalledNames().Count <= 0)
			return;

		// Spacer line that separates the scanner section from the header above.
		WriteBlankLine();
		// Second emphasized header, written only when at least one scanner name exists.
		WriteLine("Microsoft Visual C++ Redistributables (New)", true);

		// Each name is written with three leading spaces. A null name becomes just the three
		// spaces, because string concatenation treats null as empty.
		foreach (string name in DriverScanner.GetInstalledNames())
			WriteLine("   " + name);
	}

	/// <summary>
	/// Answers whether the product, or a later release that this method treats as covering it, is
	/// detected. For 2008 through 2013 products the answer comes only from IsProductInstalled calls
	/// and is returned at once. For 2015 through 2022 products, a positive IsProductInstalled
	/// result for the same or a later year of the same architecture returns true; otherwise the
	/// method falls through to the scanner's installation records, where any release year at or
	/// above the product's year counts. Products not named in the chain, such as Vc2005X86,
	/// Vc2005X64 and Vc2010Other, go straight to that scanner check.
	/// </summary>
	public static bool IsInstalledOrSuperseded(Product product)
	{
		// Each 2008 branch returns its value outright, true or false, so the scanner comparison at
		// the end is never reached for these products. A base release also counts as present when
		// a later service pack of the same architecture is detected, but not the reverse:
		// Vc2008X86 accepts Vc2008Sp1X86, while Vc2008Sp1X86 checks only itself.
		if (product == Product.Vc2008X86)
			return IsProductInstalled(Product.Vc2008X86) || IsProductInstalled(Product.Vc2008Sp1X86);
		if (product == Product.Vc2008Sp1X86)
			return IsProductInstalled(Product.Vc2008Sp1X86);
		if (product == Product.Vc2008X64)
			return IsProductInstalled(Product.Vc2008X64) || IsProductInstalled(Product.Vc2008Sp1X64);
		if (product == Product.Vc2008Sp1X64)
			return IsProductInstalled(Product.Vc2008Sp1X64);
		// 2010 follows the same pattern: the base X86 or X64 release is satisfied by its Sp1 of
		// the same architecture, and the Sp1 query accepts only itself.
		if (product == Product.Vc2010X86)
			return IsProductInstalled(Product.Vc2010X86) || IsProductInstalled(Product.Vc2010Sp1X86);
		if (product == Product.Vc2010Sp1X86)
			return IsProductInstalled(Product.Vc2010Sp1X86);
		if (product == Product.Vc2010X64)
			return IsProductInstalled(Product.Vc2010X64) || IsProductInstalled(Product.Vc2010Sp1X64);
		if (product == Product.Vc2010Sp1X64)
			return IsProductInstalled(Product.Vc2010Sp1X64);
		// For 2012, each release accepts itself and every later update of the same architecture.
		// Vc2012Update1X86 is true if Update1, Update3 or Update4 X86 is detected, but a detected
		// Vc2012X86 alone does not satisfy it.
		if (product == Product.Vc2012X86)
			return IsProductInstalled(Product.Vc2012X86) || IsProductInstalled(Product.Vc2012Update1X86) || IsProductInstalled(Product.Vc2012Update3X86) || IsProductInstalled(Product.Vc2012Update4X86);
		if (product == Product.Vc2012Update1X86)
			return IsProductInstalled(Product.Vc2012Update1X86) || IsProductInstalled(Product.Vc2012Update3X86) || IsProductInstalled(Product.Vc2012Update4X86);
		if (product == Product.Vc2012Update3X86)
			return IsProductInstalled(Product.Vc2012Update3X86) || IsProductInstalled(Product.Vc2012Update4X86);
		if (product == Product.Vc2012Update4X86)
			return IsProductInstalled(Product.Vc2012Update4X86);
		// The X64 chain mirrors the X86 one. No branch mixes architectures, so an X86 detection
		// never satisfies an X64 query.
		if (product == Product.Vc2012X64)
			return IsProductInstalled(Product.Vc2012X64) || IsProductInstalled(Product.Vc2012Update1X64) || IsProductInstalled(Product.Vc2012Update3X64) || IsProductInstalled(Product.Vc2012Update4X64);
		if (product == Product.Vc2012Update1X64)
			return IsProductInstalled(Product.Vc2012Update1X64) || IsProductInstalled(Product.Vc2012Update3X64) || IsProductInstalled(Product.Vc2012Update4X64);
		if (product == Product.Vc2012Update3X64)
			return IsProductInstalled(Product.Vc2012Update3X64) || IsProductInstalled(Product.Vc2012Update4X64);
		if (product == Product.Vc2012Update4X64)
			return IsProductInstalled(Product.Vc2012Update4X64);
		// 2013 accepts only itself and consults no later year. A false result is final for 2013
		// queries because it is returned directly.
		if (product == Product.Vc2013X86)
			return IsProductInstalled(Product.Vc2013X86);
		if (product == Product.Vc2013X64)
			return IsProductInstalled(Product.Vc2013X64);

		// From 2015 on, a query is met by the same or any later listed year of the same
		// architecture; for example, Vc2015X86 is true when only Vc2022X86 is detected. These
		// branches only return true, so a miss continues to the scanner check below instead of
		// returning false.
		if (product == Product.Vc2015X86 && (IsProductInstalled(Product.Vc2015X86) || IsProductInstalled(Product.Vc2017X86) || IsProductInstalled(Product.Vc2019X86) || IsProductInstalled(Product.Vc2022X86)))
			return true;
		if (product == Product.Vc2015X64 && (IsProductInstalled(Product.Vc2015X64) || IsProductInstalled(Product.Vc2017X64) || IsProductInstalled(Product.Vc2019X64) || IsProductInstalled(Product.Vc2022X64)))
			return true;
		if (product == Product.Vc2017X86 && (IsProductInstalled(Product.Vc2017X86) || IsProductInstalled(Product.Vc2019X86) || IsProductInstalled(Product.Vc2022X86)))
			return true;
		if (product == Product.Vc2017X64 && (IsProductInstalled(Product.Vc2017X64) || IsProductInstalled(Product.Vc2019X64) || IsProductInstalled(Product.Vc2022X64)))
			return true;
		if (product == Product.Vc2019X86 && (IsProductInstalled(Product.Vc2019X86) || IsProductInstalled(Product.Vc2022X86)))
			return true;
		if (product == Product.Vc2019X64 && (IsProductInstalled(Product.Vc2019X64) || IsProductInstalled(Product.Vc2022X64)))
			return true;
		// The 2022 branches accept only themselves, because no later year is listed.
		if (product == Product.Vc2022X86 && IsProductInstalled(Product.Vc2022X86))
			return true;
		if (product == Product.Vc2022X64 && IsProductInstalled(Product.Vc2022X64))
			return true;

		// Shared fallback for 2015-and-later misses and for products not named above. With no
		// installation records, the answer is false.
		if (DriverScanner.GetInstallations() == null || DriverScanner.GetInstallations().Count <= 0)
			return false;

		// Year and architecture come from RedistributableExtensions, and the loop compares each
		// record against them.
		int year = RedistributableExtensions.GetYear(product);
		Architecture architecture = RedistributableExtensions.GetArchitecture(product);

		// Records are checked in the order DriverScanner returns them, and the first qualifying
		// one ends the search.
		foreach (InstallationInfo info in DriverScanner.GetInstallations())
		{
			// The release year must be at least the product's year and the architecture must be
			// equal; null records are skipped. For example, a Vc2017X64 query is met by a record
			// with ReleaseYear 2019 and the architecture GetArchitecture gives for Vc2017X64, but
			// not by a 2015 record. IsListedByScanner, reached earlier through IsProductInstalled,
			// demands an equal year instead.
			if (info != null && info.ReleaseYear >= year && info.Architecture == architecture)
				return true;
		}

		// Reached when no record qualifies.
		return false;
	}

	/// <summary>
	/// Checks the registry checkers first and returns true as soon as one stored checker reports
	/// this product from GetKind and passes IsScoreAtLeastEight. A checker of the right kind that
	/// fails the score test does not end the search; later checkers of the same kind, from repeated
	/// definitions, are still tried. If none qualifies, or if anything throws, the answer comes
	/// from IsListedByScanner.
	/// </summary>
	public static bool IsProductInstalled(Product product)
	{
		// Wraps the whole checker walk, so a failure in the cast, GetKind or IsScoreAtLeastEight
		// falls through to the scanner instead of reaching the caller.
		try
		{
			// The list is null only before any detector has been constructed; this static method
			// then relies on the scanner alone.
			if (detectedCheckers != null)
			{
				// Entries arrive in ascending key order, which is the order of the definition
				// table.
				foreach (DictionaryEntry entry in detectedCheckers)
				{
					// RebuildCheckerList stores only VcRedistChecker values, so this cast holds
					// for lists it built. An exception here is swallowed below and ends the
					// checker search early.
					VcRedistChecker checker = (VcRedistChecker)entry.Value;
					// The kind test runs first, so IsScoreAtLeastEight is asked only of checkers
					// for the requested product.
					if (checker != null && checker.GetKind() == product && checker.IsScoreAtLeastEight())
						return true;
				}
			}
		}
		catch
		{
		}

		// Reached when no checker qualifies or an exception interrupted the loop; the scanner is
		// consulted in both cases.
		return IsListedByScanner(product);
	}

	/// <summary>
	/// Matches only products from firstScannedProduct (Vc2015X86) upward. It first tries the installed
	/// names, then the installation records.
	/// </summary>
	private static bool IsListedByScanner(Product product)
	{
		// Any exception from the scanner or from the year and architecture lookups makes the
		// method return false instead of propagating.
		try
		{
			// Products below Vc2015X86 go no further, so older runtimes depend on the registry checkers
			// alone.
			if ((int)product < firstScannedProduct)
				return false;

			// First source: display names reported by the scanner, matched by substring on a year
			// token and an architecture token.
			if (DriverScanner.GetInstalledNames() != null && DriverScanner.GetInstalledNames().Count > 0)
			{
				// Any product past the cutoff that is not one of the eight mapped below leaves
				// both tokens null. That skips name matching and leaves only the installation
				// records.
				string year = null;
				string architecture = null;

				// Maps each 2015 to 2022 product to the year text and the lower-case architecture
				// token searched for in names.
				if (product == Product.Vc2015X64)
				{
					year = "2015";
					architecture = "x64";
				}
				else if (product == Product.Vc2015X86)
				{
					year = "2015";
					architecture = "x86";
				}
				else if (product == Product.Vc2017X64)
				{
					year = "2017";
					architecture = "x64";
				}
				else if (product == Product.Vc2017X86)
				{
					year = "2017";
					architecture = "x86";
				}
				else if (product == Product.Vc2019X64)
				{
					year = "2019";
					architecture = "x64";
				}
				else if (product == Product.Vc2019X86)
				{
					year = "2019";
					architecture = "x86";
				}
				else if (product == Product.Vc2022X64)
				{
					year = "2022";
					architecture = "x64";
				}
				else if (product == Product.Vc2022X86)
				{
					year = "2022";
					architecture = "x86";
				}

				// Both tokens are set together by every branch above, so this test only filters
				// out unmapped products.
				if (year != null && architecture != null)
				{
					foreach (string name in DriverScanner.GetInstalledNames())
					{
						// Case-sensitive ordinal substring test on both tokens, anywhere in the
						// name; null or empty names are skipped. A name such as "Runtime 2015-2022
						// x64" therefore matches Vc2015X64 and Vc2022X64 but not Vc2017X64, and a
						// name spelled with "X64" matches no x64 product.
						if (!string.IsNullOrEmpty(name) && name.Contains(year) && name.Contains(architecture))
							return true;
					}
				}
			}

			// Unlike IsInstalledOrSuperseded, this step needs the release year to be equal. For example, a
			// scanned 2022 x64 installation does not make Vc2019X64 count as installed here.
			if (DriverScanner.GetInstallations() != null && DriverScanner.GetInstallations().Count > 0)
			{
				// Second source: installation records, compared on GetYear and GetArchitecture.
				// This step runs whenever name matching did not return true, including when it was
				// skipped.
				int releaseYear = RedistributableExtensions.GetYear(product);
				Architecture architecture = RedistributableExtensions.GetArchitecture(product);

				foreach (InstallationInfo info in DriverScanner.GetInstallations())
				{
					if (info != null && info.ReleaseYear == releaseYear && info.Architecture == architecture)
						return true;
				}
			}
		}
		catch
		{
		}

		// Reached when neither source matched, or after any exception.
		return false;
	}

	/// <summary>
	/// Version-based check that uses only DriverScanner's installation records. The registry
	/// checkers in detectedCheckers are not consulted, so no prior scan is needed. A record must
	/// match the product's architecture suffix and then pass a year-dependent version test; a null
	/// version or an empty record list gives false.
	/// </summary>
	public static bool IsVersionInstalled(Product product, Version version)
	{
		// Checked before anything else, so a null version never reaches the per-record
		// comparisons.
		if (version == null)
			return false;

		// Year and suffix depend only on the product, so they are worked out once before the
		// records are fetched.
		int year = RedistributableExtensions.GetYear(product);
		string suffix = RedistributableExtensions.ArchitectureSuffix(product);

		// Without installation records the method returns false, even if a registry checker found
		// the product.
		if (DriverScanner.GetInstallations() == null || DriverScanner.GetInstallations().Count <= 0)
			return false;

		foreach (InstallationInfo info in DriverScanner.GetInstallations())
		{
			// Each record is tested inside its own try, so a record that throws, including a null
			// record whose method call fails, is skipped and the remaining records are still
			// tried.
			try
			{
				// Records with another architecture suffix are passed over before any version
				// comparison.
				if (!info.MatchesArchitectureSuffix(suffix))
					continue;

				// Products of 2015 or later use IsAtLeast and earlier ones use
				// IsSameYearAndAtLeast; the choice rests only on the year from GetYear. A product
				// whose year is 2017 goes through IsAtLeast(2017, version), and one whose year is
				// 2013 goes through IsSameYearAndAtLeast(2013, version).
				if (year >= 2015)
				{
					if (info.IsAtLeast(year, version))
						return true;
				}
				else if (info.IsSameYearAndAtLeast(year, version))
				{
					return true;
				}
			}
			catch
			{
			}
		}

		// No record matched.
		return false;
	}

	/// <summary>
	/// Sends one message to MessageWritten subscribers with this instance as sender. A null
	/// message, or an event with no subscribers, is dropped without any output.
	/// </summary>
	protected void RaiseMessage(LogMessage message)
	{
		// Exceptions thrown by a subscriber are swallowed, so logging cannot abort detection or
		// reporting. With several subscribers, one that throws stops delivery to those after it in
		// the invocation list, because the multicast call ends at the exception.
		try
		{
			// The event is copied to a local first, so removing the last subscriber between the
			// null test and the call cannot cause a null invocation.
			MessageHandler handler = MessageWritten;
			// Both conditions are needed: having no subscribers leaves handler null, and a null
			// message is never delivered.
			if (handler != null && message != null)
				handler(this, message);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Single path that all the Write helpers go through, so RaiseMessage's null and exception
	/// handling applies to every line.
	/// </summary>
	protected void WriteMessage(LogMessage message)
	{
		RaiseMessage(message);
	}

	/// <summary>
	/// Spacer line that WriteReport writes before each section header.
	/// </summary>
	protected void WriteBlankLine()
	{
		// A blank line is sent as a single space, under the same category as the other helpers,
		// not as an empty string.
		WriteMessage(new LogMessage(LogCategories.a, " "));
	}

	/// <summary>
	/// Carries the emphasis flag that WriteReport sets for its section headers.
	/// </summary>
	protected void WriteLine(string text, bool emphasis)
	{
		WriteMessage(new LogMessage(LogCategories.a, text, emphasis));
	}

	/// <summary>
	/// Plain line without an emphasis argument; the LogMessage constructor overload it calls
	/// decides the default.
	/// </summary>
	protected void WriteLine(string text)
	{
		WriteMessage(new LogMessage(LogCategories.a, text));
	}
}
