/*
 * Runs a file browser in a list box. OpenPath fills the list with a parent entry, the
 * subdirectories and, unless directories are being picked, the files that match the filter.
 * Selecting a file copies its name into the input field. Double-clicking or OK either enters a
 * directory or passes a full path to OnConfirm. OnConfirm checks the path against the mode, asks
 * before overwriting when asked to, and reports through the callbacks that Initialize stores after
 * Awake has wired the buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

namespace LevelDesigner
{
	public class FileDialogLogic : MonoBehaviour
	{
		public enum FileDialogMode
		{
			Open,
			OpenDirectory,
			Save
		}
		
		public class FileEntry
		{
			public string filename;
			public string fullpath;
			public bool isDirectory;
		}

		public DevMenu.ListBoxLogic listBoxLogic;
		public Text pathText;
		public InputField filenameInputField;
		public Button okButton;
		public Button cancelButton;
		public Object multiChoiceCanvasPrefab;
		
		UnityEngine.Events.UnityAction<string> onConfirmCallback;
		UnityEngine.Events.UnityAction onCancelCallback;
		string currentDirectory;
		List<FileEntry> fileEntries = new List<FileEntry>();
		string filenameFilter = "*";
		FileDialogMode fileDialogMode;
		bool warnOnOverwrite;	// Only for FileDialogMode.Save
		
		void Awake()
		{
			listBoxLogic.Initialize(OnSelectEntry, OnDoubleClickEntry);
			listBoxLogic.EnableQuitButton(OnCancel);
			
			okButton.onClick.AddListener(OnClickOK);
			cancelButton.onClick.AddListener(OnCancel);
		}
		public void Initialize(string title="File Dialog", string path=null, string initialFilename=null, string filenameFilter="*",
			UnityEngine.Events.UnityAction<string> onConfirmCallback=null, UnityEngine.Events.UnityAction onCancelCallback=null,
			FileDialogMode fileDialogMode=FileDialogMode.Open, bool warnOnOverwrite=false)
		{
			listBoxLogic.TitleText = title;
			this.filenameFilter = filenameFilter;
			this.onConfirmCallback = onConfirmCallback;
			this.onCancelCallback = onCancelCallback;
			this.fileDialogMode = fileDialogMode;
			this.warnOnOverwrite = warnOnOverwrite;

			if (initialFilename != null)
			{
				filenameInputField.text = initialFilename;
			}
			
			// When no path is given or it can't be opened, the process's working directory is
			// shown instead.
			if (path == null || !OpenPath(path))
			{
				OpenPath(Directory.GetCurrentDirectory());
			}
		}
		
		bool OpenPath(string directoryPath)
		{
			if (Directory.Exists(directoryPath))
			{
				// Entries are collected in a separate list, so a failed read leaves the current
				// directory and list unchanged.
				List<FileEntry> newEntries = new List<FileEntry>();
				try
				{
					DirectoryInfo parentDir = Directory.GetParent(directoryPath);
					if (parentDir != null)
					{
						// At a filesystem root GetParent returns null, so no ".." entry is added.
						newEntries.Add(new FileEntry{filename="..", fullpath=parentDir.FullName, isDirectory=true});
					}
					
					var dirs = Directory.GetDirectories(directoryPath);
					foreach (string fullpath in dirs)
					{
						newEntries.Add(new FileEntry{filename=Path.GetFileName(fullpath), fullpath=fullpath, isDirectory=true});
					}
					if (fileDialogMode != FileDialogMode.OpenDirectory)
					{
						var files = Directory.GetFiles(directoryPath, filenameFilter);
					
						foreach (string fullpath in files)
						{
							newEntries.Add(new FileEntry{filename=Path.GetFileName(fullpath), fullpath=fullpath, isDirectory=false});
						}
					}
				}
				catch (System.UnauthorizedAccessException e)
				{
					// Only access errors are caught; returning false lets Initialize fall back to
					// another directory.
					ErrorPopup.PopupMessage("Could not read directory:\n" + e.Message);
					return false;	//Cancel this operation
				}
				
				currentDirectory = directoryPath;
				fileEntries = newEntries;
				listBoxLogic.Clear();
				
				pathText.text = "Path: " + directoryPath;
				
				var fileIconProps = new DevMenu.ListBoxLogic.IconProperties(ResourcesUtility.Load<Sprite>("Textures/file_icon"));
				var dirIconProps = new DevMenu.ListBoxLogic.IconProperties(ResourcesUtility.Load<Sprite>("Textures/folder_icon"));
				
				foreach (FileEntry fileEntry in fileEntries)
				{
					listBoxLogic.AddSelectableEntry(new DevMenu.ListBoxLogic.ListEntryProperties[]
					{
						(fileEntry.isDirectory) ? dirIconProps : fileIconProps,
						new DevMenu.ListBoxLogic.TextProperties(fileEntry.filename)
					});
				}
				
				return true;
			}
			
			Debug.LogError("Directory not found, or not a directory: " + directoryPath);
			return false;
		}

		void Update()
		{
			if (filenameInputField.isFocused)
			{
				// KeyPress Enter
				if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
				{
					// Enter acts as OK only while the OK button is both interactable and shown.
					if (okButton.interactable && okButton.gameObject.activeSelf)
						OnClickOK();
				}
			}
		}
		
		void OnSelectEntry(int idx)
		{
			if (idx >= 0 && idx < fileEntries.Count)
			{
				FileEntry fe = fileEntries[idx];
				
				// Selecting a directory leaves the typed name alone.
				if (!fe.isDirectory)
				{
					filenameInputField.text = fe.filename;
				}
			}
		}
		
		void OnDoubleClickEntry(int idx)
		{
			if (idx >= 0 && idx < fileEntries.Count)
			{
				FileEntry fe = fileEntries[idx];
				
				if (fe.isDirectory)
				{
					OpenPath(fe.fullpath);
				}
				else
				{
					OnConfirm(fe.fullpath);
				}
			}
		}
		
		void OnClickOK()
		{
			int idx = listBoxLogic.SelectedEntryIndex;
	
			// With an empty name field, OK on a selected directory opens it instead of confirming.
			if (idx >= 0 && idx < fileEntries.Count && StringUtility.NullOrEmpty(filenameInputField.text))
			{
				FileEntry fe = fileEntries[idx];
				if (fe.isDirectory)
				{
					OpenPath(fe.fullpath);
					return;
				}
			}
			
			if (!StringUtility.NullOrEmpty(currentDirectory) && !StringUtility.NullOrEmpty(filenameInputField.text))
			{
				// The typed name is taken relative to the directory being shown.
				string path = currentDirectory + "/" + filenameInputField.text;
				OnConfirm(path);
			}
			else
			{
				ErrorPopup.PopupMessage("No file selected.");
			}
			
		}
		
		void OnConfirm(string path)
		{
			// Open requires an existing file. Save passes the path on, asking first only when
			// warnOnOverwrite is set and the file exists.
			switch (fileDialogMode)
			{
			case FileDialogMode.Open:
				if (File.Exists(path))
				{
					if (onConfirmCallback != null)
						onConfirmCallback(path);
				}
				else
				{
					ErrorPopup.PopupMessage("File does not exist.");
				}
				break;

			case FileDialogMode.Save:
				if (warnOnOverwrite && File.Exists(path))
				{
					// A new prompt is created for each confirmation and both buttons destroy it;
					// Yes then passes the path on.
					GameObject promptObject = (GameObject) Instantiate(multiChoiceCanvasPrefab);
					MultiChoicePromptCanvasLogic multiChoiceLogic = promptObject.GetComponent<MultiChoicePromptCanvasLogic>();
					
					multiChoiceLogic.Initialize("Overwrite?", "File already exists. Overwrite?", new MultiChoicePromptCanvasLogic.ButtonInfo[] { 
						new MultiChoicePromptCanvasLogic.ButtonInfo {
							label="Yes",
							onClickCallback = delegate {
								Destroy(promptObject);
								onConfirmCallback(path);
							},
						},
						new MultiChoicePromptCanvasLogic.ButtonInfo {
							label="No",
							onClickCallback = delegate {
								Destroy(promptObject);
							},
						},
					});
				}
				else
				{
					if (onConfirmCallback != null)
						onConfirmCallback(path);
				}
				break;
			}
		}
		
		void OnCancel()
		{
			if (onCancelCallback != null)
				onCancelCallback();
		}
	}
}
