using System.Collections;
using System.Text;
using UnityEngine;

// Small helpers over the engine and the save data.
public static class UnityHelper
{
    // A bit array is saved as ints of this many bits, under the prefix followed by the int's index.
    private const int BITS_PER_KEY = 32;

    // Wraps each line of the text at word boundaries so no line is longer than line_length, unless a single word is.
    public static string format_string(string text, int line_length)
    {
        StringBuilder result = new StringBuilder();
        foreach (string line in text.Split('\n'))
        {
            if (result.Length > 0)
            {
                result.Append('\n');
            }
            int current_length = 0;
            foreach (string word in line.Split(' '))
            {
                if (current_length > 0 && current_length + 1 + word.Length > line_length)
                {
                    result.Append('\n');
                    current_length = 0;
                }
                else if (current_length > 0)
                {
                    result.Append(' ');
                    current_length++;
                }
                result.Append(word);
                current_length += word.Length;
            }
        }
        return result.ToString();
    }

    public static void set_renderer_recursively(Transform root, bool enabled)
    {
        foreach (Renderer renderer in root.gameObject.GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = enabled;
        }
    }

    public static string get_documents_path()
    {
        return Application.persistentDataPath;
    }

    public static void save_bitarray_with_prefix(string prefix, BitArray bits)
    {
        for (int key_index = 0; key_index * BITS_PER_KEY < bits.Length; ++key_index)
        {
            int value = 0;
            for (int bit = 0; bit < BITS_PER_KEY && key_index * BITS_PER_KEY + bit < bits.Length; ++bit)
            {
                if (bits[key_index * BITS_PER_KEY + bit])
                {
                    value |= 1 << bit;
                }
            }
            SaveSystem.set_int(prefix + key_index, value);
        }
    }

    // Bits that were never saved read as default_value.
    public static BitArray load_bitarray_with_prefix(string prefix, int length, bool default_value)
    {
        BitArray bits = new BitArray(length, default_value);
        for (int key_index = 0; key_index * BITS_PER_KEY < length; ++key_index)
        {
            if (!SaveSystem.has_key(prefix + key_index))
            {
                continue;
            }
            int value = SaveSystem.get_int(prefix + key_index, 0);
            for (int bit = 0; bit < BITS_PER_KEY && key_index * BITS_PER_KEY + bit < length; ++bit)
            {
                bits[key_index * BITS_PER_KEY + bit] = (value & (1 << bit)) != 0;
            }
        }
        return bits;
    }

    // Deletes the ints holding length bits, and any saved ints that follow them.
    public static void delete_bitarray_with_prefix(string prefix, int length = 0)
    {
        for (int key_index = 0; key_index * BITS_PER_KEY < length || SaveSystem.has_key(prefix + key_index); ++key_index)
        {
            SaveSystem.delete_key(prefix + key_index);
        }
    }
}
