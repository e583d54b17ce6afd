using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Serialization;
using Evreria.Connector;
using Evreria.ActivityPlugin;
using Evreria.ServiceLogging;
using Evreria.Exceptions;
using Evreria.Logging;
using Evreria.Messages;
namespace Evreria.Act.FurtherProcessingStructuredExport
{
	/// <summary>
	/// Manages the export of structured document data (<see cref="T:Evreria.Connector.Document"/>) to XML files
	/// </summary>
	/// <remarks><para>The features creates files in an export folder. The names and the number of the files depends on the available data.</para></remarks>
	public class ClsFeature : IPlugin4
	{
		/// <summary>Serialized as environment</summary>
		private ClsPsoExport mParameterSet;
		
		/// <summary>Variable member for ParameterSetForm</summary>
		private FrmParameterSet mFrmParameterSet;
		
		/// <summary>Indicates whether the export path was already checked</summary>
		private bool mInit;
		
		/// <summary>Identifies the media format "TIFF"</summary>
		/// <summary>Variable member for MediumFormatTIF</summary>
		private MediumFormat mMediumFormatTIF;
		
		/// <summary>Identifies the meidum format "JPEG"</summary>
		/// <summary>Variable member for MediumFormatJPG</summary>
		private MediumFormat mMediumFormatJPG;
		
		/// <summary>
		/// Gets or sets the parameterset of the feature <see cref="T:Evreria.Act.StructuredExport.PsoExport"/>
		/// </summary>
		/// <value>The parameterset.</value>
		/// <returns>The current parameterset.</returns>
		public ClsPsoExport ParameterSet
		{
			set
			{
				this.mParameterSet = value;
			}
			
			get
			{
				return this.mParameterSet;
			}
			
		}
		
		/// <summary>
		/// Only used as indicator if enviroment was changed through a custom parameterset editor
		/// </summary>
		/// <remarks><para>If this indicator is set to "true" and its value is requested by <see cref="P:Evreria.ProcessPlugin.IPlugin4.EnvironmentChanged" />, the complete environment is requested via <see cref="M:Evreria.ProcessPlugin.IPlugin4.Environment" /> and saved to the DSD-Database</para></remarks>
		bool mParameterSetChanged;
		
		
		public bool ParameterSetChanged
		{
			get
			{
				return this.mParameterSetChanged;
			}
			
			set
			{
				this.mParameterSetChanged = value;
			}
		}
		
		
		/// <summary>
		/// Sets/Gets the status this plugin should be in when the document is imported into the next or previous process step.
		/// </summary>
		/// <value>Pre-WorkingStatus of feature</value>
		/// <returns>Current pre-WorkingStatus of feature</returns>
		enWorkingStatus mWorkingStatus;
		
		public enWorkingStatus WorkingStatus
		{
			get
			{
				return this.mWorkingStatus;
			}
			
			set
			{
				this.mWorkingStatus = value;
			}
			
		}
		
		/// <summary>
		/// If e.g. I text recognition engines are used, they can be packed in one process step by using this flag.
		/// </summary>
		/// <value>if true, status will be managed externally for this engine</value>
		/// <returns>if true, status will be managed externally for this engine</returns>
		public bool ManageWithServiceActivityMapping
		{
			get
			{
				// Always true, so the host manages the working status for this step.
				return true;
			}
			
		}
		
		/// <summary>
		/// Property to let evreRia request wether the feature is initialized
		/// </summary>
		/// <returns><see langword="True" /> if the feature is initialized</returns>
		bool mInitialized;
		
		
		public bool Initialized
		{
			get
			{
				return this.mInitialized;
			}
			
		}
		
		
		/// <summary>
		/// The ProcessPlugin-Host is used to request or process information from/to evreRia
		/// </summary>
		/// <value>ProcessPlugin-Host</value>
		/// <returns>ProcessPlugin-Host object that was provided from EVRERIA before by setting this property</returns>
		IHost mHost;
		
		
		public IHost Host
		{
			get
			{
				return this.mHost;
			}
			set
			{
				this.mHost = value;
			}
			
		}
		
		
		
		
		
		/// <summary>Internal name of the feature</summary>
		private static readonly string sName = "StructuredExport";

		/// <summary>
		/// Constructor of <see cref="T:Evreria.Act.StructuredExport.ClsFeature"/>
		/// </summary>
		/// <exception cref="T:Evreria.Exceptions.ClsException">on error</exception>
		public ClsFeature( ) 
		{
			string conLocMethodName = "Start";

			try
			{

				conLocMethodName = "GetIcon";

				System.Reflection.Assembly asm = this.GetType ().Assembly;
				string[] names = asm.GetManifestResourceNames ();
				// The same bitmap is stored for all four resolutions, so the host scales one
				// image. A missing resource gives a null stream, the Bitmap constructor throws,
				// and the error is rethrown as a ClsException.
				Bitmap mybitmap = new Bitmap (asm.GetManifestResourceStream ("Evreria.Act.FurtherProcessingStructuredExport.Icons.WF_SIS_1.ico"));

				this.mIcons [enBitmapResolution.Bit16] = mybitmap;
				this.mIcons [enBitmapResolution.Bit32] = mybitmap;
				this.mIcons [enBitmapResolution.Bit48] = mybitmap;
				this.mIcons [enBitmapResolution.Bit64] = mybitmap;

			}
			catch (ClsException EX)
			{
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage ("UnhandledExceptionWPrefEx", EX.IdentifiedString.Text), conLocMethodName, this.mEvreriaContext);
			}
			catch (Exception ex)
			{
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage ("UnhandledExceptionWPrefEx", ex.Message), conLocMethodName, this.mEvreriaContext);
			}
		}// Constructor

		/// <summary>
		/// The "Environment" is a property that can be set as parameter environment of a module. To provide backwards
		/// compatibility, there are 2 properties named "Environment". This one is used by DSD 3.0
		/// </summary>
		/// <value>Environment</value>
		/// <returns>Current environment</returns>
		public byte[] Environment
		{
			set
			{
				this.mEnvironment = value;

				// A null or empty byte array keeps the current parameter set unchanged. Otherwise
				// the XML is deserialised, and a deserialisation failure propagates to the caller.
				if (this.mEnvironment != null)
				{
					if (this.mEnvironment.Length > 0)
					{
						MemoryStream EnvironmentStream = new MemoryStream (this.mEnvironment);
						XmlSerializer xsEnv = new XmlSerializer (typeof (ClsPsoExport));
						this.mParameterSet = (ClsPsoExport) xsEnv.Deserialize (EnvironmentStream);
					}
				}

			}

			get
			{
				string conLocMethodName = "Start";
				try
				{
					// Reading the environment when no set exists creates a default set with an
					// empty export path and marks it changed, so the host saves it.
					if (this.mParameterSet == null)
					{
						this.mParameterSet = new ClsPsoExport();
						this.mParameterSet.ExportPath = "";
						this.mParameterSetChanged = true;
					}

					MemoryStream EnvironmentStream = new MemoryStream ();

					XmlSerializer xsEnv = new XmlSerializer (typeof (ClsPsoExport));
					xsEnv.Serialize (EnvironmentStream, this.mParameterSet);

					this.mEnvironment = EnvironmentStream.ToArray ();
					return this.mEnvironment;
				}
				catch(ClsException EX)
				{
					throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage ("UnhandledExceptionWPrefEx", EX.IdentifiedString.Text), conLocMethodName, this.mEvreriaContext);
				}
				catch(Exception ex)
				{
					throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage ("UnhandledExceptionWPrefEx", ex.Message), conLocMethodName, this.mEvreriaContext);
				}

			}

		}

		/// <summary>
		/// Only used as indicator if environment was changed through a custom environment editor
		/// </summary>
		/// <value>Indicates if the environment was changed</value>
		/// <returns>Indicates wether the environment was changed</returns>
		/// <remarks><para>If this indicator is set to "true" and its value is requested by "EnvironmentChanged", the complete environment is requested via "Environment" and saved to the DSD-Database</para></remarks>
		public bool EnvironmentChanged
		{
			get
			{
				return this.mParameterSetChanged;
			}

		}

		/// <summary>
		/// This panel is shown as environment configuration panel, if <see cref="P:Evreria.ProcessPlugin.IPlugin4.ConfigurationDialogType" />
		/// is set to <see cref="enConfigurationDialogType.Panel"/>
		/// </summary>
		/// <value>Panel for Environment Editor</value>
		/// <returns>Environment Editor panel</returns>
		public Panel ParameterSetPanel
		{
			get
			{
				if (this.mFrmParameterSet != null)
				{
					return this.mFrmParameterSet.MainPanel;
				}
				else
					return null;
			}

		}

		/// <summary>
		/// A collection of icons in different resolutions
		/// </summary>
		/// <remarks><para>Use this property only to store the icons.</para></remarks>
		/// <value>The property "Icons" was not used</value>
		readonly ClsBitmapTable mIcons = new ClsBitmapTable ();

		/// <summary>
		/// To let evreRia know the bitmaps that should be used for this feature
		/// </summary>
		/// <value>Feature icons</value>
		/// <returns>Collection of icons</returns>
		public ClsBitmapTable Icons
		{
			get
			{
				return this.mIcons;
			}

		}

		/// <summary>
		/// Indicates if the feature is a group like "Version 2" or "Version 3"
		/// </summary>
		/// <value>False</value>
		/// <returns><see langword="False" /></returns>
		public bool IsGroup
		{
			get
			{
				return false;
			}

		}

		/// <summary>
		/// To let evreRia know the OEM specific name of the selected activity.
		/// </summary>
		/// <value>This property is not used</value>
		/// <returns>null</returns>
		public Feature SelectedActivity
		{
			get
			{
				return null;
			}

		}

		/// <summary>
		/// The property is used to determine the configuration dialogtype <see cref="P:Evreria.ProcessPlugin.IPlugin4.ConfigurationDialogType" />
		/// </summary>
		/// <returns>The configuration dialog type</returns>
		enConfigurationDialogType mConfigurationDialogType;
		
		
		public enConfigurationDialogType ConfigurationDialogType
		{
			get
			{
				return this.mConfigurationDialogType;
			}

		}

		/// <summary>
		/// To let evreRia know the OEM specific name of this feature
		/// </summary>
		/// <value><see cref="P:Evreria.Act.StructuredExport.ClsFeature.Name" /> property was not used</value>
		/// <returns>Name of the feature</returns>
		public string DisplayName
		{
			get
			{
				return ClsSxpGlobal.Rm.GetMessage("DisplayName").Text;
			}

		}

		/// <summary>
		/// To let evreRia know the name of this feature
		/// </summary>
		/// <value>The property &quot;Name&quot; is not used</value>
		/// <returns>EVRERIA internal name of the feature</returns>
		public string Name
		{
			get
			{
				return sName;
			}

		}

		/// <summary>
		/// To let evreRia know the Description of this feature
		/// </summary>
		/// <value>The property&quot;Description&quot;is not used</value>
		/// <returns>EVRERIA internal description of the feature</returns>
		public string Description
		{
			get
			{
				return ClsSxpGlobal.Rm.GetMessage ("FeatureDescription").Text;
			}

		}

		/// <summary>
		/// The version string
		/// </summary>
		/// <value>The core version of an assembly</value>
		/// <returns>Core version of the assembly</returns>
		public string Version
		{
			get 
			{
				return System.Windows.Forms.Application.ProductVersion;
			}
		}

		/// <summary>
		/// The LogManager
		/// </summary>
		/// <value>gives back the logmanager configured in evreRia</value>
		/// <returns>Instance of the current evreria logmanager</returns>
		public ClsLogManager2 LogManager 
		{
			get 
			{
				return this.mLogManager;
			}
		}

		/// <summary>EVRERIA context variable to provide reference informations (document and process) in raised exceptions</summary>
		ClsEvreriaContext mEvreriaContext = new ClsEvreriaContext();
		/// <summary>
		/// The current <see cref="T:Evreria.Connector.ProcessStep"/> object.
		/// </summary>
		ProcessStep mProcessStep;
		
		/// <summary>
		/// Gets or sets the process step
		/// </summary>
		/// <value>Provides reference to the process step</value>
		/// <returns>Reference to the process step</returns>
		public ProcessStep ProcessStep
		{
			get
			{
				return this.mProcessStep;
			}
			set
			{
				this.mProcessStep = value;
			}

		}



		/// <summary>
		/// A variable member of the environment property that only can be accessed thru the property itself
		/// </summary>
		private byte[] mEnvironment;
		private string mExportPath = "";
		

		/// <summary>
		/// Clone the parameter set stored in DSD with attributes into the memory model
		/// </summary>
		/// <exception cref="T:Evreria.Exceptions.ClsException">on error</exception>
		public void Initialize( ) 
		{
			string conLocMethodName = "Start"; 
			try 
			{
				if (this.mProcessStep == null)
					throw new ClsExplicitException(ClsSxpGlobal.Rm.GetMessage("NullReference", new object[]{"mProcessStep"}), conLocMethodName, this.mEvreriaContext);

				this.mEnvironment = this.mProcessStep.ParameterSet;
				// A null or empty stored parameter set gives defaults. Stored data that cannot be
				// deserialised is replaced by defaults too, so a bad stored set never stops
				// Initialize.
				if (this.mEnvironment != null && this.mEnvironment.Length > 0) 
				{
					try
					{
						MemoryStream xReadStream = new MemoryStream( this.mEnvironment );
						XmlSerializer xsEnv = new XmlSerializer( typeof(ClsPsoExport ) );
						this.mParameterSet = (ClsPsoExport) xsEnv.Deserialize( xReadStream );
						if (this.mParameterSet.ExportPath == null)
						{
							this.mParameterSet.ExportPath = "";
							// Setting this flag reports EnvironmentChanged as true, so the host
							// reads Environment again and stores the repaired set.
							this.mParameterSetChanged = true;
						}

					}
					catch
					{
						this.mParameterSet = new ClsPsoExport();
						this.mParameterSet.ExportPath = "";
						this.mParameterSetChanged = true;
					}

				}
				else
				{
					this.mParameterSet = new ClsPsoExport();
					this.mParameterSet.ExportPath = "";
					this.mParameterSetChanged = true;
				}
				 
				conLocMethodName = "SetParamSetData"; 
				// Save data to member variables.
				this.mExportPath = this.mParameterSet.ExportPath;

				this.mInitialized = true;
			}
			catch (ClsExplicitException Ex)
			{
				throw new ClsException (Ex); 
			}
			catch (ClsException EX)
			{
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("UnhandledExceptionWPrefEx", EX.IdentifiedString.Text), conLocMethodName, this.mEvreriaContext); 
			}
			catch (Exception ex)
			{						
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("UnhandledExceptionWPrefEx", ex.Message), conLocMethodName, this.mEvreriaContext);
			}				
		}// Initialize()





		/// <summary>
		/// Method processes the export of Evreria document.
		/// Header fields would be exported in a XML file, subdocuments would be exported in subdirs.
		/// </summary>
		/// <exception cref="T:Evreria.Exceptions.ClsException">
		/// on error
		/// </exception>
		/// <param name="pDocument">evreRia document to export to XML files (<see cref="T:Evreria.Connector.Document"/>)</param>
		/// <returns><see langword="True" /> in all cases</returns>
		public bool Execute(ref Document pDocument)
		{
			string conLocMethodName = "Start";
			try
			{

				//If Document NULL
				if (pDocument == null)
					throw new ClsExplicitException(ClsSxpGlobal.Rm.GetMessage ("NullReference", new object[] {"pDocument"}), conLocMethodName, this.mEvreriaContext);

				this.mEvreriaContext.Document = pDocument;

				//If export path NULL
				if (this.mExportPath == null)
					throw new ClsExplicitException(ClsSxpGlobal.Rm.GetMessage("NullReference", new object[]{"mExportPath"}), conLocMethodName, this.mEvreriaContext);

				//Get JPEG format from DSD
				this.mMediumFormatJPG = pDocument.Process.OwnSession.GetDsd().GlobalMediumFormatCollection.GetByName ("JPEG");
				if (this.mMediumFormatJPG == null)
					throw new ClsExplicitException(ClsSxpGlobal.Rm.GetMessage("UnknownMediumFormat", new object[]{"JPEG"}), conLocMethodName, this.mEvreriaContext);
				//Get TIFF format from DSD
				this.mMediumFormatTIF = pDocument.Process.OwnSession.GetDsd().GlobalMediumFormatCollection.GetByName ("TIFF");
				if (this.mMediumFormatTIF == null)
					throw new ClsExplicitException(ClsSxpGlobal.Rm.GetMessage("UnknownMediumFormat", new object[]{"TIFF"}), conLocMethodName, this.mEvreriaContext);

				//Check path only on first execution
				if (this.mInit == false)
				{
					if (!Directory.Exists(this.mExportPath))
						throw new ClsExplicitException(ClsSxpGlobal.Rm.GetMessage("DirNotFound", new object[]{this.mExportPath}), conLocMethodName, this.mEvreriaContext);
					this.mInit = true;
				}

				//Get and check name of document
				string DocName = "";
				// A name made only of whitespace is rejected here. ExportDoc below rejects only a
				// null or zero-length name, so this stricter rule applies to the top-level
				// document only.
				if (pDocument.Name == null)
					throw new ClsExplicitException(ClsSxpGlobal.Rm.GetMessage ("NoDocumentName"), conLocMethodName, this.mEvreriaContext);
				if (pDocument.Name.Trim().Length == 0)
					throw new ClsExplicitException(ClsSxpGlobal.Rm.GetMessage("NoDocumentName"), conLocMethodName, this.mEvreriaContext);
				DocName = pDocument.Name;

				//create a directory under exportpath with the document name
				// Each document starts again from the configured export path, so every
				// top-level document gets its own folder directly under it.
				this.mExportPath = this.mParameterSet.ExportPath;
				if (! this.mExportPath.EndsWith ("\\"))
					this.mExportPath += "\\";
				// The check runs before the name is appended, so a document name containing ".."
				// or a rooted path throws before any folder is deleted or created.
				CheckPathInFolder(this.mExportPath, this.mExportPath + DocName);
				this.mExportPath += DocName;
				if (Directory.Exists(this.mExportPath))
				{
					//if Directory exists, Check Parameterset if existing exportfolder should be deleted
					if (this.mParameterSet.DeleteExistingDir)
					{
					    //delete and create the Directory
						conLocMethodName = "Delete Directory";
						this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("DeleteExportPath", new object[]{this.mExportPath})),  ClsLogging.enEntryTyp.INFO);
						// Deleting recursively removes everything below the document folder,
						// including subdocument folders and files from earlier runs, before the
						// tree is written again.
						Directory.Delete(this.mExportPath, true);

						conLocMethodName = "Create Directory";
						this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("CreateExportPath", new object[]{this.mExportPath})),  ClsLogging.enEntryTyp.INFO);
						Directory.CreateDirectory(this.mExportPath);
					}
					else
					{
						// When deletion is off, the existing folder is kept and files are written
						// into it. File.Create overwrites files of the same name, and files with
						// other names stay.
						this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("DeleteExportPath", new object[]{this.mExportPath})),  ClsLogging.enEntryTyp.DEBUG);
					}
				}
				else
				{
					//create path
					conLocMethodName = "Create Directory";
					this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("CreateExportPath", new object[]{this.mExportPath})),  ClsLogging.enEntryTyp.INFO);
					Directory.CreateDirectory(this.mExportPath);
				}

				//export the doc and its subdocs
				conLocMethodName = "ExportDoc";
				// Passing null makes ExportDoc stream each medium straight into its file. With a
				// list, each medium's bytes would be buffered, kept in the list and then copied to
				// the file.
				List<byte[]> filesInMemory = null;

				ExportDoc(pDocument, true, this.mExportPath, filesInMemory);
				return true;
			}

			catch (ClsExplicitException Ex)
			{
				throw new ClsException(Ex);
			}

			catch (ClsException EX) 
			{
				throw new ClsException(EX, ClsSxpGlobal.Rm.GetMessage("MethodFailed", new object[] {"Evreria.Act.StructuredExport.ClsFeature.Execute"}), conLocMethodName, this.mEvreriaContext); 
			}

			catch (Exception ex) 
			{
				throw new ClsException(ex, ClsSxpGlobal.Rm.GetMessage("MethodFailed", new object[] {"Evreria.Act.StructuredExport.ClsFeature.Execute"}), conLocMethodName, this.mEvreriaContext);
			}
		}// Execute()



		/// <summary>
		/// If a document will be exported then it is exported in this method with hierarchy
		/// </summary>
		/// <param name="pTopLevel">True if document root element</param>
		/// <param name="pExportPath">Destination of all exported document</param>
		/// <param name="pDocument">EVRERIA document of which should be exportet (<see cref="T:Evreria.Connector.Document"/>)</param>
		void ExportDoc(Document pDocument, bool pTopLevel, string pExportPath, List<byte[]> filesInMemory)
		{
			string conLocMethodName = "Start (TopLevel: " + pTopLevel.ToString () + ")";

			try
			{
				// Errors below are reported against the document being exported. A null document
				// makes pDocument.Name on the next check throw, and the outer catch wraps that
				// NullReferenceException as a ClsException.
				if (pDocument != null)
				{
					this.mEvreriaContext.Document = pDocument;
				}

				if (pDocument.Name == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage("NullReference", new object[]{"pDocument.Name"}), conLocMethodName, this.mEvreriaContext);
				if (pDocument.Name.Length == 0)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage("NoDocumentName"), conLocMethodName, this.mEvreriaContext);
						
				if (pDocument.SubDocuments == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage("NullReference", new object[]{"pDocument.SubDocuments"}), conLocMethodName, this.mEvreriaContext);

				if (this.mMediumFormatTIF == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage("NullReference", new object[]{"mMediumFormatTIF"}), conLocMethodName, this.mEvreriaContext);
				if (this.mMediumFormatJPG == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage("NullReference", new object[]{"mMediumFormatJPG"}), conLocMethodName, this.mEvreriaContext);

				// Output for Log-File
				conLocMethodName = "LogManager.Log";
				if (pDocument.Type != null)
					this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("ExportDocument", new object[]{pDocument.Name, pDocument.Type.Name}), conLocMethodName, this.mEvreriaContext),  ClsLogging.enEntryTyp.INFO);
				else
					this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("ExportDocument", new object[]{pDocument.Name, "Unknown"}), conLocMethodName, this.mEvreriaContext),  ClsLogging.enEntryTyp.INFO);

				if (pExportPath.EndsWith("\\") == false)
					pExportPath = pExportPath + "\\";

				//create a directory
				if (pTopLevel == false)
				{
					//set the path
					CheckPathInFolder(pExportPath, pExportPath + pDocument.Name);
					pExportPath = pExportPath + pDocument.Name;
					if (Directory.Exists(pExportPath) == false)
					{
						conLocMethodName = "Create Directory";
						// The log text uses mExportPath, the top-level document folder, not
						// pExportPath, so these messages name the parent export folder rather than
						// the subdocument's own folder.
						this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("CreateExportPath", new object[]{ this.mExportPath}), conLocMethodName, this.mEvreriaContext),  ClsLogging.enEntryTyp.INFO);
						Directory.CreateDirectory(pExportPath);
					}
					else
					{
		
						//if Directory exists, Check Parameterset if existing exportfolder should be deleted
						if (this.mParameterSet.DeleteExistingDir)
						{

							//delete and create the Directory
							conLocMethodName = "Delete Directory";
							this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("DeleteExportPath", new object[]{this.mExportPath}), conLocMethodName, this.mEvreriaContext),  ClsLogging.enEntryTyp.INFO);
							// Subdocuments follow the same delete-and-recreate rule as the
							// top-level folder. With DeleteExistingDir off, an existing subfolder
							// is reused unchanged.
							Directory.Delete(pExportPath, true);

							conLocMethodName = "Create Directory";
							this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("CreateExportPath", new object[]{this.mExportPath}), conLocMethodName, this.mEvreriaContext),  ClsLogging.enEntryTyp.INFO);
							Directory.CreateDirectory(pExportPath);
						}
					}


					//add path delim
					pExportPath = pExportPath + "\\";

				}

		
				foreach(Medium mMed in pDocument.Media)
				{
					//reset the flag before starting the export for each media
					bool exportMedia = true;
					// Export medium if format is TIF or JPG
					if (mMed.Format == this.mMediumFormatTIF || mMed.Format == this.mMediumFormatJPG)
					{
						// Is empty page and param WorkOnEmptyPages set to false
						if (mMed.Empty && ! this.mParameterSet.WorkOnEmptyPages)
						{
							exportMedia = false;
						}
					}

					if(exportMedia==true)
					{
						//Set the complete imagepath to export
						conLocMethodName = "set Imagepath";
						// The file extension comes from the medium format's name, not from the
						// original file name. For example, medium "scan01.tif" in format "JPEG"
						// becomes "scan01.JPEG".
						string strImagePath = pExportPath + Path.GetFileNameWithoutExtension(mMed.Name) + "." + mMed.Format.Name;
						// A medium name could contain directory parts, so the resolved file path
						// is checked against the document folder.
						CheckPathInFolder(pExportPath, strImagePath);
							
						conLocMethodName = "create file from stream";
						this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("CreateFile", new object[]{pDocument.Name, strImagePath}), conLocMethodName, this.mEvreriaContext),  ClsLogging.enEntryTyp.INFO);
						FileStream sFile = File.Create(strImagePath);

						try
						{

							conLocMethodName = "WriteToStream";
                                                        if (filesInMemory == null)
                                                        {
							    mMed.WriteToStream(sFile);
                                                        }
                                                        else
                                                        {
							        MemoryStream memFile = new MemoryStream();
							        mMed.WriteToStream(memFile);
							        byte[] bytem = memFile.ToArray();
							        filesInMemory.Add(bytem);
							        // Copies in 4096-byte blocks. The Seek is needed because
							        // WriteToStream leaves the position at the end, and Read would
							        // otherwise return 0 at once.
							        byte[] buffer = new byte[0x1000];
                                                                int num;
							        memFile.Seek(0L, SeekOrigin.Begin);
							        while ((num = memFile.Read(buffer, 0, 0x1000)) > 0)
							        {
								    sFile.Write(buffer, 0, num);
							        }
                                                        }

                                                        conLocMethodName = "FileStreamClose Close";
							// Close and Dispose are both called. The second call is harmless on a
							// FileStream, and the finally block releases the handle when
							// WriteToStream throws.
							sFile.Close();
						}
						finally
						{
							if (sFile != null)
							{
								((IDisposable) sFile).Dispose();
							}
						}

					}
				}

				//then handle subdocuments
				string AbsStrucName = pDocument.Name;
				// The XML file name is prefixed with every ancestor's name. For example,
				// subdocument "Inv" under "Batch" under "Root" gives "Root_Batch_Inv.xml".
				this.BuildAbsDocName (ref AbsStrucName, pDocument);
					
				conLocMethodName = "Write Fields to XML-File";
				// pExportPath already ends with a separator, so this path contains a doubled
				// separator. GetFullPath and the file system collapse it.
				CheckPathInFolder(pExportPath, pExportPath + Path.DirectorySeparatorChar + AbsStrucName + ".xml");
				this.WriteFieldsToXmlFile(pExportPath + Path.DirectorySeparatorChar + AbsStrucName + ".xml", pDocument);

					

				conLocMethodName = "Log ExportSubDocs rec.";
				this.mLogManager.Log(new ClsMessage(ClsSxpGlobal.Rm.GetMessage("ExportSubdocs", new object[]{pDocument.SubDocuments.Count}), conLocMethodName, this.mEvreriaContext),  ClsLogging.enEntryTyp.INFO);

				conLocMethodName = "ExportDoc rec.";
				// Subdocuments are exported depth-first after the parent's media and XML. Each one
				// receives this document's folder as its base, so the folder tree follows the
				// document hierarchy.
				foreach (Document subDocument in pDocument.SubDocuments)
				{
					this.ExportDoc(subDocument, false, pExportPath, filesInMemory);
				}// foreach subdoc

                                // The context is set back to this document after the recursion, so
                                // errors raised later by the caller refer to the parent and not to
                                // the last subdocument.
                                this.mEvreriaContext.Document = pDocument;
			}
			catch (ClsExplicitException Ex)
			{
				throw new ClsException(Ex);
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("MethodFailed", new object[]{"Evreria.Act.ClsFeature.StrucuredExport.ExportDoc"}), conLocMethodName, this.mEvreriaContext); 
			}	
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("MethodFailed", new object[]{"Evreria.Act.ClsFeature.StrucuredExport.ExportDoc"}), conLocMethodName, this.mEvreriaContext);
			}
		}// ExportDoc()

		/// <summary>
		/// Method exports the header field values of a evreRia document into an XML file with fieldname
		/// </summary>
		/// <param name="pFileName">Filename under which the XML should be stored</param>
		/// <param name="pDoc">EVRERIA document from which the field values should be.(<see cref="T:Evreria.Connector.Document"/>)</param>
		void WriteFieldsToXmlFile(string pFileName, Document pDoc)
		{
			string conLocMethodName = "start";
			try
			{
				if (string.IsNullOrEmpty (pFileName))
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("NullReference", new object[]{"pFileName"}), conLocMethodName, this.mEvreriaContext);
				if (pDoc == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("NullReference", new object[]{"pDoc"}), conLocMethodName, this.mEvreriaContext);
				if (string.IsNullOrEmpty (pDoc.Name))
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("NullReference", new object[]{"pDoc.Name"}), conLocMethodName, this.mEvreriaContext);


				// this is the root element
				ClsXmlExportDocument xba = new ClsXmlExportDocument ();
				xba.DocumentName = pDoc.Name;

				if (pDoc.Type == null || string.IsNullOrEmpty (pDoc.Type.Name))
					xba.DocumentType = "";
				else
					xba.DocumentType = pDoc.Type.Name;

				if (pDoc.Type != null)
				{
					// Insert field definitions into Xml
					if (pDoc.Type.FieldDefinitions.Count > 0)
					{
						conLocMethodName = "set FieldDefs";
						foreach (FieldDefinition fieldDef in pDoc.Type.FieldDefinitions)
						{
							// mount Xml with fieldDefs
							ClsXmlExportFieldDef fd = new ClsXmlExportFieldDef ();
							fd.Name = fieldDef.Name;

							// Enum ToString never returns an empty string, so in practice the else
							// branch never runs.
							if (!string.IsNullOrEmpty (fieldDef.Type.ToString ()))
								fd.Type = fieldDef.Type.ToString ();
							else
								fd.Type = "";

							// A definition with subdefinitions is written as one nested group
							// entry and no default is recorded. Only leaf definitions carry a
							// Default value.
							if (fieldDef.SubFieldDefinitions.Count > 0)
							{
								ClsXmlExportFieldDef subFd = this.GetXmlFieldDefGroup (fieldDef.SubFieldDefinitions);
								fd.SubFieldDefs.Add (subFd);
							}
							else
							{
								// if fieldDef has a default add default
								if (fieldDef.HasDefault)
								{
									// Types not listed here, such as group, leave Default unset
									// even when HasDefault is true. Numeric and date defaults are
									// formatted with the current culture.
									switch (fieldDef.Type)
									{
										case FieldDataType.varchar:
											fd.Default = fieldDef.VarcharValue;
											break;
										case FieldDataType.integer:
											fd.Default = fieldDef.IntValue.ToString ();
											break;
										case FieldDataType.floatingpoint:
											fd.Default = fieldDef.FloatValue.ToString ();
											break;
										case FieldDataType.datetime:
											fd.Default = fieldDef.DatetimeValue.ToString ();
											break;
									}
								}
								else
									fd.Default = "";
							}

							xba.FieldDefs.Add (fd);

						}
					}

					// Insert table definitions into Xml
					if (pDoc.Type.TableDefinitions.Count > 0)
					{
						conLocMethodName = "Set TableDefs";
						foreach (TableDef tableDef in pDoc.Type.TableDefinitions)
						{
							ClsXmlExportTableDef td = new ClsXmlExportTableDef ();
							td.TableDefName = tableDef.Name;
							if (tableDef.CellDefs.Count > 0)
							{
								foreach (CellDef cellDef in tableDef.CellDefs)
								{
									ClsXmlExportCellDef cd = new ClsXmlExportCellDef ();
									cd.Name = cellDef.Name;
									td.CellDefs.Add (cd);
								}
							}
							xba.TableDefs.Add (td);
						}
					}
				}


				// insert fields into xml
				if (pDoc.Fields.Count > 0)
				{
					conLocMethodName = "GetXmlFields";
					xba.Fields = this.GetXmlFields (pDoc.Fields);
				}

				// insert tables into xml
				if (pDoc.Tables.Count > 0)
				{
					conLocMethodName = "GetXmlTables";
					xba.Tables = this.GetXmlTables (pDoc.Tables);
				}



				//now write File
				XmlSerializer mySerializer = new XmlSerializer(typeof(ClsXmlExportDocument));
				// StreamWriter creates or overwrites the file using UTF-8; it is closed even when
				// Serialize throws.
				using (StreamWriter myWriter = new StreamWriter(pFileName))
					mySerializer.Serialize(myWriter, xba);
										
			}
			catch (ClsExplicitException Ex)
			{
				throw new ClsException(Ex);
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext); 
			}	
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext);
			}

		}// _WriteFieldsToXmlFile



		/// <summary>
		/// Method returns a complete field structure in evreRia document with XML serialization controling attributes
		/// </summary>
		/// <param name="pTables">Table (<see cref="T:Evreria.Connector.FieldTable"/>) of a evreRia document.</param>
		/// <returns>Table list (<see cref="T:System.Collections.Generic.List`1"/>) that can be used for XML serialisation.</returns>
		List<ClsXmlExportTable> GetXmlTables(FieldTableColl pTables)
		{
			string conLocMethodName = "Start";
			try
			{
				if (pTables == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("NullReference", new object[]{"pTables"}), conLocMethodName, this.mEvreriaContext);

				List<ClsXmlExportTable> result = new List<ClsXmlExportTable>();
				foreach (FieldTable xTable in pTables)
				{
					// new xml structure for table
					ClsXmlExportTable xmlTable = new ClsXmlExportTable ();
					xmlTable.TableName = xTable.Name;

					// insert rows into xml structure for table
					if (xTable.Rows.Count > 0)
					{
						foreach (TableRow row in xTable.Rows)
						{
							ClsXmlExportRow xmlTableRow = new ClsXmlExportRow ();
							foreach (TableCell cell in row.Cells)
							{
								ClsXmlExportCell xmlTableCell = new ClsXmlExportCell ();
								xmlTableCell.CellName = cell.Name;
								xmlTableCell.CellValue = cell.Value;
								xmlTableRow.Cells.Add (xmlTableCell);
							}
							xmlTable.Rows.Add (xmlTableRow);
						}
					}

					result.Add (xmlTable);
				}
				return result;
			}
			catch (ClsExplicitException Ex)
			{
				throw new ClsException(Ex);
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext); 
			}	
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext);
			}
		}// GetXmlTables

		/// <summary>
		/// Method returns a complete field structure in evreRia document with XML serialization controling attributes
		/// </summary>
		/// <param name="pFields">Fields (<see cref="T:Evreria.Connector.FieldColl"/>) of a evreRia document</param>
		/// <returns>Field list (<see cref="T:System.Collections.Generic.List`1"/>) that can be used for XML serialisation</returns>
		List<ClsXmlExportField> GetXmlFields(FieldColl pFields)
		{
			string conLocMethodName = "Start";
			try
			{
				if (pFields == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("NullReference", new object[]{"pFields"}), conLocMethodName, this.mEvreriaContext);

				List<ClsXmlExportField> result = new List<ClsXmlExportField>();

				foreach (Field currentField in pFields)
				{
					// Only these five field types are accepted. Any other type stops the whole
					// export with InvalidFieldType, not just the one field.
					if (currentField.Type != FieldDataType.varchar &&
						currentField.Type != FieldDataType.integer &&
						currentField.Type != FieldDataType.floatingpoint &&
						currentField.Type != FieldDataType.group &&
						currentField.Type != FieldDataType.datetime)
						throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("InvalidFieldType", new object[]{currentField.Type.ToString()}), conLocMethodName, this.mEvreriaContext);
					
					if (currentField.Type == FieldDataType.group)
					{
						// A group with no subfields is dropped silently. A group that has
						// subfields becomes one entry whose children hold the subfields, and the
						// group's own name is not copied.
						if (currentField.SubFields.Count > 0)
						{
							// Recursion depth follows the nesting depth of the groups. A cycle in
							// SubFields would recurse until a stack overflow occurs.
							ClsXmlExportField subGroup = this.GetXmlFieldGroup (currentField.SubFields);
							result.Add (subGroup);
						}
					}
					else
					{
						ClsXmlExportField newField = new ClsXmlExportField ();
						newField.FieldName = currentField.Name;
						newField.FieldValue = currentField.Value;
						result.Add (newField);
					}
				}
				return result;
			}
			catch (ClsExplicitException Ex)
			{
				throw new ClsException(Ex);
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext); 
			}	
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext);
			}
		}//GetXmlFields

		/// <summary>
		/// Method returns a complete field definition structure in evreRia document type with XML serialization controling attributes.
		/// </summary>
		/// <param name="pFields">Field (<see cref="T:Evreria.Connector.Field"/>) of a evreRia document type(<see cref="T:Evreria.Connector.DocumentType"/>)</param>
		/// <returns>Field list (<see cref="T:System.Collections.Generic.List`1"/>) that can be used for XML serialisation</returns>
		ClsXmlExportField GetXmlFieldGroup(FieldColl pFields)
		{
			string conLocMethodName = "Start";
			try
			{
				if (pFields == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("NullReference", new object[]{"pFields"}), conLocMethodName, this.mEvreriaContext);

				// The returned wrapper has no FieldName or FieldValue. It only collects the
				// subfields.
				ClsXmlExportField result = new ClsXmlExportField ();

				foreach (Field currentField in pFields)
				{
					if (currentField.Type != FieldDataType.varchar &&
						currentField.Type != FieldDataType.integer &&
						currentField.Type != FieldDataType.floatingpoint &&
						currentField.Type != FieldDataType.group &&
						currentField.Type != FieldDataType.datetime)
						throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("InvalidFieldType", new object[]{currentField.Type.ToString()}), conLocMethodName, this.mEvreriaContext);

					if (currentField.Type == FieldDataType.group)
					{
						if (currentField.SubFields.Count > 0)
						{
							ClsXmlExportField subGroup = this.GetXmlFieldGroup (currentField.SubFields);
							result.SubFields.Add (subGroup);
						}
					}
					else
					{
						ClsXmlExportField newField = new ClsXmlExportField ();
						newField.FieldName = currentField.Name;
						newField.FieldValue = currentField.Value;
						result.SubFields.Add (newField);
					}
				}
				return result;
			}
			catch (ClsExplicitException Ex)
			{
				throw new ClsException(Ex);
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext); 
			}	
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext);
			}
		}// GetXmlFieldGroup

		/// <summary>
		/// Method returns a complete field definition structure in evreRia document type with XML serialization controling attributes.
		/// </summary>
		/// <param name="pFieldDefs">Field definition (<see cref="T:Evreria.Connector.FieldDefinition"/>) of a evreRia document type(<see cref="T:Evreria.Connector.DocumentType"/>)</param>
		/// <returns>Field definition list (<see cref="T:System.Collections.Generic.List`1"/>) that can be used for XML serialisation</returns>
		List<ClsXmlExportFieldDef> GetXmlFieldDefs(FieldDefinitionColl pFieldDefs)
		{
			string conLocMethodName = "Start";
			try
			{
				if (pFieldDefs == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("NullReference", new object[]{"pFieldDefs"}), conLocMethodName, this.mEvreriaContext);

				List<ClsXmlExportFieldDef> result = new List<ClsXmlExportFieldDef>();

				foreach (FieldDefinition currentField in pFieldDefs)
				{
					if (currentField.Type != FieldDataType.varchar &&
						currentField.Type != FieldDataType.integer &&
						currentField.Type != FieldDataType.floatingpoint &&
						currentField.Type != FieldDataType.group &&
						currentField.Type != FieldDataType.datetime)
						throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("InvalidFieldType", new object[]{currentField.Type.ToString()}), conLocMethodName, this.mEvreriaContext);

					if (currentField.Type == FieldDataType.group)
					{
						if (currentField.SubFieldDefinitions.Count > 0)
						{
							ClsXmlExportFieldDef subGroup = this.GetXmlFieldDefGroup (currentField.SubFieldDefinitions);
							result.Add (subGroup);
						}
					}
					else
					{
						ClsXmlExportFieldDef newField = new ClsXmlExportFieldDef ();
						newField.Name = currentField.Name;
						newField.Type = currentField.Type.ToString ();

						if (currentField.HasDefault)
						{
							switch (currentField.Type)
							{
								case FieldDataType.varchar:
									newField.Default = currentField.VarcharValue;
									break;
								case FieldDataType.integer:
									newField.Default = currentField.IntValue.ToString ();
									break;
								case FieldDataType.floatingpoint:
									newField.Default = currentField.FloatValue.ToString ();
									break;
								case FieldDataType.datetime:
									newField.Default = currentField.DatetimeValue.ToString ();
									break;
							}
						}
						else
							newField.Default = "";

						result.Add (newField);
					}
				}
				return result;
			}
			catch (ClsExplicitException Ex)
			{
				throw new ClsException(Ex);
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext); 
			}	
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext);
			}

		}//getXmlFields

		/// <summary>
		/// Method returns a complete field definition structure in evreRia document type with XML serialization controling attributes.
		/// </summary>
		/// <param name="pFieldDefs">Field defenition (<see cref="T:Evreria.Connector.FieldDefinition"/>) of a evreRia document type(<see cref="T:Evreria.Connector.DocumentType"/>)</param>
		/// <returns>Field definition list (<see cref="T:System.Collections.Generic.List`1"/>) that can be used for XML serialisation</returns>
		ClsXmlExportFieldDef GetXmlFieldDefGroup(FieldDefinitionColl pFieldDefs)
		{
			string conLocMethodName = "Start";
			try
			{
				if (pFieldDefs == null)
					throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("NullReference", new object[]{"pFieldDefs"}), conLocMethodName, this.mEvreriaContext);

				ClsXmlExportFieldDef result = new ClsXmlExportFieldDef ();

				foreach (FieldDefinition currentField in pFieldDefs)
				{
					if (currentField.Type != FieldDataType.varchar &&
						currentField.Type != FieldDataType.integer &&
						currentField.Type != FieldDataType.floatingpoint &&
						currentField.Type != FieldDataType.group &&
						currentField.Type != FieldDataType.datetime)
						throw new ClsExplicitException (ClsSxpGlobal.Rm.GetMessage ("InvalidFieldType", new object[]{currentField.Type.ToString()}), conLocMethodName, this.mEvreriaContext);

					if (currentField.Type == FieldDataType.group)
					{
						if (currentField.SubFieldDefinitions.Count > 0)
						{
							ClsXmlExportFieldDef subGroup = this.GetXmlFieldDefGroup (currentField.SubFieldDefinitions);
							result.SubFieldDefs.Add (subGroup);
						}
					}
					else
					{
						ClsXmlExportFieldDef newField = new ClsXmlExportFieldDef ();
						newField.Name = currentField.Name;
						newField.Type = currentField.Type.ToString ();
						if (currentField.HasDefault)
						{
							switch (currentField.Type)
							{
								case FieldDataType.varchar:
									newField.Default = currentField.VarcharValue;
									break;
								case FieldDataType.integer:
									newField.Default = currentField.IntValue.ToString ();
									break;
								case FieldDataType.floatingpoint:
									newField.Default = currentField.FloatValue.ToString ();
									break;
								case FieldDataType.datetime:
									newField.Default = currentField.DatetimeValue.ToString ();
									break;
							}
						}
						else
							newField.Default = "";

						result.SubFieldDefs.Add (newField);
					}
				}
				return result;
			}
			catch (ClsExplicitException Ex)
			{
				throw new ClsException(Ex);
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext); 
			}	
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext);
			}
		}//getXmlFields

		/// <summary>
		/// Method builds the Complete document name with name from parent documents
		/// </summary>
		/// <param name="pAbsDocName">Complete document name string</param>
		/// <param name="pDoc">The document. (<see cref="T:Evreria.Connector.Document"/>)</param>
		void BuildAbsDocName(ref string pAbsDocName, Document pDoc)
		{
			string conLocMethodName = "Start";
			try
			{
				if (pDoc.Parent != null)
				{
					conLocMethodName = "set parent.name";
					// Each recursion step prepends one ancestor's name, working from the nearest
					// parent up to the root, so the root name ends up first.
					pAbsDocName = pDoc.Parent.Name + "_" + pAbsDocName;
					conLocMethodName = "BuildAbsDocName rec.";
					this.BuildAbsDocName(ref pAbsDocName, pDoc.Parent);
				}
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("MethodFailed", new object[] {"Evreria.Act.StructuredExport.ClsFeature.BuildAbsDocName"}), conLocMethodName, this.mEvreriaContext); 
			}
			
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("MethodFailed", new object[] {"Evreria.Act.StructuredExport.ClsFeature.BuildAbsDocName"}), conLocMethodName, this.mEvreriaContext);
			}
				
			
		}


		/// <summary>
		/// Ensures that a path lies below the given folder
		/// </summary>
		/// <param name="pFolder">Folder that has to contain the path</param>
		/// <param name="pPath">Path to check</param>
		private static void CheckPathInFolder(string pFolder, string pPath)
		{
			// The folder is normalised to end in exactly one separator, so "C:\Export" cannot
			// prefix-match a sibling such as "C:\ExportOld". GetFullPath also resolves ".."
			// segments, so a name like "..\x" is judged by where it really lands.
			string folder = Path.GetFullPath(pFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(pPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			// Path names are compared case-insensitively, as Windows paths are. The length test
			// rejects a path that resolves to the folder itself (for example an empty or "."
			// name), so every checked path must be a strict child.
			if (!fullPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase) || fullPath.Length <= folder.Length)
				throw new ArgumentException("Path is outside of the export folder: " + pPath);
		}

		/// <summary>
		/// Dispose objects of class <see cref="T:Evreria.Act.StructuredExport.ClsFeature"/>
		/// </summary>
		/// <exception cref="T:Evreria.Exceptions.ClsException">on error</exception>
		public void Dispose()
		{
			string conLocMethodName = "Start";
			try
			{
				this.mInitialized = false;
				if (this.mFrmParameterSet != null)
				{
					this.mFrmParameterSet.Dispose ();
				}
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("MethodFailed", new object[] {"Evreria.Act.ClsFeature.Dispose"}), conLocMethodName, this.mEvreriaContext); 
			}	
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("MethodFailed", new object[] {"Evreria.Act.ClsFeature.Dispose"}), conLocMethodName, this.mEvreriaContext);
			}

		}// Dispose()
		


		/// <summary>
		/// Method initializes the feature. evreRia will use this method after the dialogtype <see cref="P:Evreria.ProcessPlugin.IPlugin4.ConfigurationDialogType" />
		/// is set to <see cref="enConfigurationDialogType.Panel"/>
		/// </summary>
		/// <exception cref="T:Evreria.Exceptions.ClsException">on error</exception>
		public void InitializeForm()
		{
			string conLocMethodName = "Start"; 
			try 
			{
				this.mFrmParameterSet = new FrmParameterSet (this);
			}
			catch (ClsExplicitException Ex)
			{
				throw new ClsException (Ex);
			}
			catch (ClsException EX) 
			{ 
				throw new ClsException (EX, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext); 
			}	
			catch (Exception ex) 
			{ 
				throw new ClsException (ex, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), conLocMethodName, this.mEvreriaContext);
			}
		}// InitializeForm()






		/// <summary>
		/// The LogManager
		/// </summary>
		readonly ClsLogManager2 mLogManager = new ClsLogManager2 ();

		ClsStatusDefinitionCollection mStatusDefinitions = new ClsStatusDefinitionCollection ();
		public ClsStatusDefinitionCollection StatusDefinitions
		{
			get { return this.mStatusDefinitions; }
		}

		/// <summary>
		/// Version properties
		/// </summary>
		public enAssemblyUseableType AssemblyUseableType
		{
			get { return enAssemblyUseableType.PostEditing; }
		}

		/// <summary>
		/// COde from V2: Method is called before document will be saved. If FALSE is returned then the document will not be saved
		/// </summary>
		/// <returns></returns>
		public bool BeforeSave()
		{
			return true;
		}//BeforeSaveCheck()

	}

}
