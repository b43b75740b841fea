/*
 * Collects rows of values under named columns and exports them as CSV text. Init must run first,
 * all columns must be added before any row, and NewRow must precede SetValue, which writes into
 * the newest row. AttachToEmail writes the CSV to a file and opens a mail link that carries it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

namespace App
{
	public class LoggerLogic : MonoBehaviour
	{

		private List<string> columns;
		private List<Dictionary<string, object>> loggedValues;

		public void Init()
		{
			columns = new List<string>();
            loggedValues = new List<Dictionary<string, object>>();
		}

		public void AddColumns(params string[] strings)
		{
            columns.AddRange(strings);
		}

        public void SetValue(string column, object value)
		{
			loggedValues[loggedValues.Count - 1][column] = value;
		}

		public void NewRow()
		{
			loggedValues.Add(new Dictionary<string, object>());

            foreach (string col in columns)
			{
				// Every column starts as "?", so GetCSVString can index any column and unset cells
				// print as "?".
				loggedValues[loggedValues.Count - 1][col] = "?";
			}

			
		}

		string GetCSVString()
		{
			// For TestMe this yields the rows "123, 1234, ?, ?" and "?, ?, Hello, ?" under the
			// header "A, B, C, D".
			string final = "Time," + DateTime.Now.ToString() + "\n\n";

			for (int i = 0; i < columns.Count;i++)
			{
				final += columns[i];

				if (i < columns.Count - 1)
				{
					final += ", ";
  				}
			}
			final += "\n";

			foreach (Dictionary<string, object> row in loggedValues)
			{
				for (int i = 0; i < columns.Count;i++)
				{
					final += row[columns[i]].ToString();

  					if (i < columns.Count - 1)
  					{
  						final += ", ";
  					}
				}

				final += "\n";
			}

			return final;
		}

		public void AttachToEmail(string email)
		{
            FileInfo fi = new FileInfo(Application.persistentDataPath + "/lastgame.csv");
            var writer = fi.CreateText();

            writer.Write(GetCSVString()); 
            writer.Close();

			// The CSV is built a second time for the body, so its timestamp can differ from the
			// file's.
			Application.OpenURL("mailto:" + email + "?subject=" + UrlEncode("Ambitious Dirt Play Log (CSV)") + "&body=" + UrlEncode(GetCSVString()));
		}

        string UrlEncode(string str)
		{
			// EscapeURL turns spaces into "+", which mailto links do not read as spaces, so each
			// becomes %20.
			return WWW.EscapeURL(str).Replace("+", "%20");
		}

		//use for tests
		public void TestMe()
		{
			Init();

			AddColumns("A","B","C","D");

			NewRow();

			SetValue("A", 123);
			SetValue("B", 1234);

			NewRow();

			SetValue("C", "Hello");

			AttachToEmail("tester@studio.example");
		}

	}
}
