using JB.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace RENRAFEN.IO
{
	/// <summary>
	/// Stellt Methoden zum Importieren von Excel-Dateien zusammen
	/// </summary>
	public static class ExcelImport
	{
		/// <summary>
		/// Importiert die Resorts aus einer Excel-Liste
		/// </summary>
		/// <param name="_Data"></param>
		public static void ImportResorts(tr4lData _Data)
		{
			// Dateidialog öffnen
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
			dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			dlg.Filter = "Excel-Dateien (*.xls, *.xlsx)|*.xls;*.xlsx|Alle Dateien (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.Title = "Bitte eine Datei zum Importieren wählen";

			// Datei auswählen
			if (dlg.ShowDialog() == true)
			{
				DataTable Resorts;

				// Excel-Datei einlesen
				try { Resorts = JB.Data.Excel.ExcelToDataTable(dlg.FileName, 0); }
				catch (Exception ex) { MessageBox.Show("Beim Inportieren ist folgender Fehler aufgetreten:\r\n\r\n" + ex.Message, "Fehler beim Importieren", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }

				// Liste aller vorhandenen Resorts anlegen
				List<string> ResortList = new List<string>();
				// This list is taken once before the import. Names added from the file are not
				// added to it, so repeats within the same file get no warning.
				foreach (tr4lData.tbl_categoryRow Row in _Data.tbl_category.Rows) { ResortList.Add(Row.Caption); }

				// Alle Resorts durchlaufen,...
				foreach (DataRow _Row in Resorts.Rows)
				{
					// Only the first column is read, and empty cells are skipped.
					string ResortName = _Row.Field<string>(0);
					if (string.IsNullOrEmpty(ResortName)) { continue; }

					// ... auf 32 Zeichen kürzen, falls sie länger sind
					if (ResortName.Length > 32)
					{
						if (MessageBox.Show("Das Resort \"" + ResortName + "\" überschreitet die maximale Länge von 32 Zeichen,\r\nsoll es auf 32 Zeichen gekürzt werden?", "Hinweis", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) { continue; }
						ResortName = ResortName.Substring(0, 32);
					}

					// ... und ein Warnung anzeigen, falls sie schon vorhanden sind
					if (ResortList.Contains(ResortName)) { if (MessageBox.Show("Es existiert bereits ein Resort mit den Namen \"" + ResortName + "\",\r\nmöchten Sie es trotzdem importieren?", "Redundanz festgestellt", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) { AddResort(ResortName, _Data); } }
					// und sonst einfach hinzufügen
					else { AddResort(ResortName, _Data); }
				}
			}
		}
		/// <summary>
		/// The row is only added to the in-memory dataset; nothing is saved here.
		/// </summary>
		private static void AddResort(string _ResortName, tr4lData _Data)
		{
			tr4lData.tbl_categoryRow Row = _Data.tbl_category.Newtbl_categoryRow();
			Row.Caption = _ResortName;
			_Data.tbl_category.Addtbl_categoryRow(Row);
		}
	}
}
