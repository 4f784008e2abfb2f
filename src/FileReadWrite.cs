/*
 * Reads and writes whole files in two formats, MessagePack binary and Unity JsonUtility text, plus
 * an append that keeps a JSON list. The writers create the target folder first. The readers throw
 * when the file is missing and turn any parse error into a new Exception that carries the old
 * message and stack trace as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MessagePack;
using UnityEngine;

public static class FileReadWrite
{
    public static void WriteBinaryFile<T>(T obj, string path)
    {
        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        // FileMode.Create truncates an existing file, so a shorter payload leaves no old bytes
        // behind.
        using (Stream stream = File.Open(path, FileMode.Create))
        {
            MessagePackSerializer.Serialize(stream, obj);
        }
    }

    public static T ReadBinaryFile<T>(string path)
    {
        if (!File.Exists(path))
        {
            throw new Exception("File Path doesn't exist!");
        }

        // The file was checked to exist above, so OpenOrCreate here opens it rather than making a
        // new empty file.
        using (Stream stream = File.Open(path, FileMode.OpenOrCreate))
        {
            stream.Position = 0;
            try
            {
                return MessagePackSerializer.Deserialize<T>(stream);
            }
            catch (Exception e)
            {
                // The new Exception holds only the text. The original exception object is not
                // attached as its inner exception.
                throw new Exception("Loading failed! " + e.Message + " " + e.StackTrace);
            }
        }
    }

    public static void WriteJsonFile<T>(T obj, string path)
    {
        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        var jsonStr = JsonUtility.ToJson(obj, true);
        File.WriteAllText(path, jsonStr);
    }

    public static T ReadJsonFile<T>(string path)
    {
        if (!File.Exists(path))
        {
            throw new Exception("File Path doesn't exist!");
        }

        var jsonStr = File.ReadAllText(path);

        try
        {
            return JsonUtility.FromJson<T>(jsonStr);
        }
        catch (Exception e)
        {
            throw new Exception("Loading failed! " + e.Message + " " + e.StackTrace);
        }
    }

    /// <summary>
    /// JsonUtility cannot write a bare list as the top-level value, so the list travels inside this
    /// object's items field.
    /// </summary>
    [Serializable]
    class Wrapper<T>
    {
        public List<T> items;
    }

    /// <summary>
    /// Each call reads, grows and rewrites the whole file. A file holding items a and b becomes a,
    /// b, c after appending c. Unlike WriteJsonFile, it does not create the folder.
    /// </summary>
    public static void AppendJsonFile<T>(T obj, string path)
    {
        List<T> dataList;

        if (File.Exists(path))
        {
            string existingJson = File.ReadAllText(path);
            // An existing but empty file starts a new list instead of being parsed.
            if (string.IsNullOrEmpty(existingJson))
            {
                dataList = new List<T>();
            }
            else
            {
                dataList = JsonUtility.FromJson<Wrapper<T>>(existingJson).items;
            }
        }
        else
        {
            dataList = new List<T>();
        }

        dataList.Add(obj);

        string newJson = JsonUtility.ToJson(new Wrapper<T> { items = dataList }, true);

        File.WriteAllText(path, newJson);
    }

    /// <summary>
    /// A missing file is not an error. Only a failing delete throws, with its text rewrapped as in
    /// the readers.
    /// </summary>
    public static void DeleteFile(string path)
    {
        if (!File.Exists(path))
        {
            return;
        }

        try
        {
            File.Delete(path);
        }
        catch (Exception e)
        {
            throw new Exception("Deleting file failed! " + e.Message + " " + e.StackTrace);
        }
    }
}
