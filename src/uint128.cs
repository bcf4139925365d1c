// 128 flag bits kept in four 32-bit words, so they can be saved as ints.
public class uint128
{
    public static readonly int s_array_size = 4;

    public uint[] value_array = new uint[s_array_size];

    public bool get_index(int index)
    {
        return MathHelper.bitwise_value_get(value_array[index / 32], index % 32);
    }

    public void set_index(int index, bool on_off)
    {
        value_array[index / 32] = MathHelper.bitwise_value_set(value_array[index / 32], index % 32, on_off);
    }
}
