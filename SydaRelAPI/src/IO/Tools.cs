using System;
using System.Text;
using System.IO;

namespace SydaRel.API.IO
{
	public static class Tools
	{
        /// <summary>
        /// Читает указанное количество байт с указанного смещения из файла и возвращает их в виде массива байт.
        /// Внимание. Все операции в потоке вызывают его синхронизацию и последующую потерю работы даже с будучи
        /// создана в асинхронном режиме. Не рекомендуется использовать класс для чтения данных.
        /// </summary>
        public static byte[] Read(Stream stream, Int64 pos, int size)
		{
			stream.Seek(pos, SeekOrigin.Begin);
			byte[] buf = new byte[size];
			// A single Read may return fewer than size bytes, so it reads on until the end of the
			// stream; only bytes past the end stay zero.
			int done = 0, read;
			while(done < size && (read = stream.Read(buf, done, size - done)) > 0) done += read;
			return buf;
        }
        /// <summary>
        /// Считывает неприрывно, в отличии от FileStream, с которым невозможно продолжить читать файл, попавший в ASCII последовательность 0x00 1A
        /// </summary>
        public static byte[] FileContent(String path)
        {
            System.IO.FileStream inFile = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                // Reads the whole file into one array; FileShare.ReadWrite lets files that other
                // processes hold open for writing still be read.
                byte[] tmpBuf = new byte[inFile.Length];
                inFile.Read(tmpBuf, 0, tmpBuf.Length);
                return tmpBuf;
            }
            finally
            {
                inFile.Close();
            }
        }

        public static string FileContentString(string path)
        {
            return FileContentString(path, Encoding.Default);
        }

        public static string FileContentString(string path, Encoding encoding)
        {
            System.IO.FileStream inFile = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            // Closing the reader also closes the stream, so the stream is closed directly only
            // when creating or closing the reader failed.
            bool closeInFile = false;
            try
            {
                System.IO.StreamReader sr = new System.IO.StreamReader(inFile, encoding);
                try
                {
                    return sr.ReadToEnd();
                }
                finally
                {
                    sr.Close();
                    closeInFile = true;
                }
            }
            finally
            {
                if (!closeInFile)
                {
                    inFile.Close();
                }
            }
        }

        public static long GetFileSize(this String path)
        {
            FileStream inFile = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                return inFile.Length;
            }
            finally
            {
                inFile.Close();
            }
        }

        /// <summary>
        /// Побайтово сравнивает два файла.
        /// </summary>
        /// <param name="path1">Путь первого файла.</param>
        /// <param name="path2">Путь второго файла.</param>
        /// <returns>True, если файлы равны. False, если есть отличия.</returns>
        public static bool CompareFiles(string path1, string path2)
        {
            FileStream inFile1 = null;
            FileStream inFile2 = null;
            try
            {
                inFile1 = new FileStream(path1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                inFile2 = new FileStream(path2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Differing lengths return false without reading any content.
                if (inFile1.Length != inFile2.Length)
                {
                    return false;
                }
                // Both files are read whole into memory, so this suits only files that fit in
                // memory.
                byte[] tmpBuf1 = new byte[inFile1.Length];
                byte[] tmpBuf2 = new byte[inFile2.Length];

                inFile1.Read(tmpBuf1, 0, tmpBuf1.Length);
                inFile2.Read(tmpBuf2, 0, tmpBuf2.Length);

                for (int i = 0; i < tmpBuf1.Length; i++)
                {
                    if (tmpBuf1[i] != tmpBuf2[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            finally
            {
                if (inFile1 != null)
                {
                    inFile1.Close();
                }
                if (inFile2 != null)
                {
                    inFile2.Close();
                }
            }
        }
    }
}
