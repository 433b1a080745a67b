/*
 * Account balance for human dubbing, plus trial listens left.
 */
namespace elteNia.model
{
    /// <summary>
    /// 真人配音余额（分）和剩余试音次数
    /// </summary>
    public class SysBill
    {
        public float words { get; set; }
        public int tryTimes { get; set; }
    }
}
