/*
 * Provides app-wide static data: a loader that reads an encrypted file from the working directory,
 * decrypts it with AESUtil and turns the JSON into a list of AuditionPerson, plus string tables
 * for voices and background music. ReadLocalInit returns an empty list instead of throwing when
 * reading, decrypting or parsing fails. The music tables are linked by a short code: the second
 * column of every bg row matches the second column of a bgType row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using elteNia.model;
using elteNia.util;

namespace elteNia
{
    public partial class App : System.Windows.Application
    {



        /// <summary>
        /// Picks the file and key from type: 1 selects moreAuditionSet.data, and any other value,
        /// including the default 0, selects auditionSet.data with the fixed AESUtil.AESPW key.
        /// registerCode is read only when type is 1.
        /// </summary>
        public static List<AuditionPerson> ReadLocalInit(String registerCode = null,int type = 0)
        {
            try
            {

                // 读取配置文件 并解密
                String path = Environment.CurrentDirectory + "//auditionSet.data";
                String key = AESUtil.AESPW;
                if (type == 1)
                {
                    path = Environment.CurrentDirectory + "//moreAuditionSet.data";
                    // The key is the 16-character MD5 string that EncryptUtil derives from
                    // registerCode, so this file decrypts only under the same code it was
                    // encrypted with.
                    key = EncryptUtil.GetMd5Str_16(registerCode);
                }

                // The whole file is read as one string in the system default encoding, and that
                // string is what AesDecrypt takes as its ciphertext.
                System.IO.StreamReader file = new System.IO.StreamReader(path, System.Text.Encoding.Default);
                string jsonStr = file.ReadToEnd();
                file.Close();
                jsonStr = AESUtil.AesDecrypt(jsonStr, key);




                // Text that does not parse as a JSON array of AuditionPerson objects throws here
                // and ends in the catch below.
                List<AuditionPerson> personList = JsonConvert.DeserializeObject<List<AuditionPerson>>(jsonStr);
                return personList;



            }
            catch (Exception ex)
            {

            }
            // Reached only after a step above throws, such as a missing file, a wrong key or bad
            // JSON, so these failures give the caller an empty list rather than an exception.
            return new List<AuditionPerson>();
        }


        /// <summary>
        /// Each row is {voice code, display label}, and the trailing number of each label is the
        /// row index plus one across all 88 rows. For example, fyr[3,0] is "baidu_103" and the
        /// label in fyr[3,1] ends in 4. "speech_anonyf" appears twice, at rows 14 and 45 with
        /// different labels, so a search by code stops at the first.
        /// </summary>
        public static String[,] fyr = new String[,]{
            {"my_xiaoyan","晓燕女1" },
            {"my_xiaofeng","小峰男2" },

            {"baidu_5", "度小娇女3"},
            {"baidu_103","度米朵童声4" },
            {"baidu_106","度博文男5" },
              {"base_aisjiuxu", "许久男6"},
            {"base_aisxping", "小萍女7"},
            {"baidu_111","度小萌女8" },
            {"base_aisbabyxu","许小宝女童9" },
            {"base_aisjinger",  "小倩女10"},
            {"baidu_110","度小童女11" },

             {"speech_xiyaof","小妖12" },
                 {"speech_gqlanf","小兰女13" },
             {"speech_jjingfp","晶晶女14" },
             {"speech_anonyf","小佚女15" },
              {"speech_yukaim_all","俞老师男16" },


              {"xiaoxin","蜡笔小新17" },
            {"xiaowanzi","小丸子18" },
            {"dalong","粤语19" },
            {"xiaomei","粤语20" },
            {"WebTTSWS_x2_xiaoqian","东北话21" },
            {"xiaolin","台湾话22" },
            {"WebTTSWS_x2_xiaorong","四川话23" },
            {"WebTTSWS_x2_xiaokun","河南话24" },
            {"aisxqiang","湖南话25" },
            {"WebTTSWS_x2_xiaoying","陕西话26" },
             {"aiscatherine","英语27" },
                       {"vimary","英语28" },
                       {"henry","英语29" },
                       {"aistom","英语30" },
                       {"aisjohn","英语31" },
                       {"baidu_0", "度女声32" },
                          {"baidu_1", "度男声33" },
                          {"baidu_3", "度逍遥34" },
                          {"baidu_4", "度YY35" },
                  {"WebTTSWS_x2_xiaofeng", "飞飞36" },
                           {"WebTTSWS_x2_qige", "小洋37" },
                           {"WebTTSWS_x2_xiaoshi_cts", "小倩38" },
                           {"my_xiaoguan", "小俊39" },
                           {"WebTTSWS_x2_xiaoyuan", "程程40" },
                           {"my_xiaobin", "斌哥41" },
                           {"my_yifeng", "小光42" },
                           {"my_yuanye", "老马43" },
                           {"WebTTSWS_x2_xiaoxue", "小薛44" },
                           {"WebTTSWS_x_xiaomeng", "瑶瑶45" },
                             {"speech_anonyf", "小妮46"},
                           {"speech_lzyinf", "小颍47"},
                           {"speech_dlaf", "多拉爱梦48"},
                           {"speech_xijunm", "小军49"},
                           {"speech_geyou", "葛优50"},
                           {"speech_gdgm", "郭德纲51"},
                           {"speech_swkm", "孙悟空52"},
                           {"speech_hbrinf", "快乐智慧53"},
                           {"speech_zxcm", "周星驰54"},
                           {"speech_zzxiangm", "赵忠祥55"},
                           {"speech_feyinf", "风吟56"},
                           {"speech_xjingf_gushi", "小静57"},
                           {"T_5","T情感女58"},
            {"T_4","T温暖女59" },
            {"T_6","T情感男60" },
            {"T_1","T亲和男61" },
            {"T_0","T亲和女62" },
            {"T_2","T成熟男63" },
            {"T_3","T活力男64" },
            {"ali_Siyue","思悦65" },
             {"ali_Amei","阿美66" },
            {"ali_Xiaoxue","小雪67" },
            {"ali_Sijing","思婧68" },
             {"ali_Siqi","思琪69" },
            {"ali_Sicheng","思诚70" },
            {"ali_Sitong","思彤71" },
             {"ali_Xiaobei","小北72" },

            {"T_1000","智侠男73" },
            {"T_1001","智瑜女74" },
            {"T_1002","智聆女75" },
              {"T_1003","智美女76" },
              {"T_1050","Jack77" },
            {"T_1051","Rose78" },
            {"WebTTSWS_x2_qianqian","倩倩79" },
            {"WebTTSWS_x2_nannan","楠楠80" },
            {"WebTTSWS_x2_xiaofang","芳芳81" },
            {"WebTTSWS_x_xiaowei","小魏82" },

            {"ali_Aiqi","艾琪(温柔女)83" },
            {"ali_Aixia","艾夏(亲和女)84" },
            {"ali_Aiyuan","艾媛女85" },
            {"ali_Aida","艾达86" },
            {"ali_Aixiang","艾祥男87" },
            {"ali_Aiwei","艾薇(萝莉女)88" },
        };


        /// <summary>
        /// Each row is {display label, category code}, the reverse of fyr's column order. Of the 8
        /// categories, "wbjy" and "zdy" have no tracks in bg, so filtering bg by them yields no
        /// rows.
        /// </summary>
        public static String[,] bgType = new String[,]{

{"广告促销", "ggcx"},
                          {"专题宣传","ztxc" },
                              {"课件多媒体", "kjdmt"},
                              {"童声配音", "tspy"},
                                  {"节日祝福", "jrzf"},
                                  {"彩铃配音", "clpy"},
                                  {"无背景音", "wbjy"},

               {"自定义", "zdy"},

        };

        /// <summary>
        /// Each row is {track label, category code from bgType, mp3 path relative to the working
        /// directory}. For example, filtering the 13 rows by "tspy" gives the three children's-song
        /// tracks.
        /// </summary>
        public static String[,] bg = new String[,]{

                 {"促销神曲1", "ggcx",  "bg/001075.mp3"},
                              {"促销神曲2","ggcx", "bg/001003.mp3" },
                              {"浑厚大气音乐","ztxc" , "bg/004007.mp3"},
                              {"气势磅礴音乐", "ztxc","bg/004009.mp3" },
                                  {"经典大气音乐", "kjdmt" ,"bg/003019.mp3"},
                              {"轻快音乐", "kjdmt" , "bg/003009.mp3" },
                              {"经典儿歌1", "tspy" , "bg/007004.mp3"},
                              {"经典儿歌2", "tspy" , "bg/007001.mp3"},
                              {"经典儿歌3", "tspy" , "bg/007005.mp3"},
                                  {"喜庆元宵", "jrzf","bg/001132.mp3" },
                                  {"圣诞歌", "jrzf", "bg/001099.mp3"},
                                  {"彩铃配音1", "clpy","bg/006032.mp3" },
                                  {"彩铃配音2", "clpy","bg/006028.mp3" },



        };

        /// <summary>
        /// Uses the same {voice code, label} layout as fyr, but its 14 rows keep their fyr label
        /// numbers, so here a number is not the row index. For example, "度女声32" sits at row 10. Row
        /// 0 pairs fyr's first label with the code "base_xiaoyan" rather than "my_xiaoyan".
        /// </summary>
        public static String[,] fyrBatch = new String[,]{

            {"base_xiaoyan","晓燕女1" },

            {"baidu_5", "度小娇女3"},
            {"baidu_103","度米朵童声4" },
            {"baidu_106","度博文男5" },
              {"base_aisjiuxu", "许久男6"},
            {"base_aisxping", "小萍女7"},
            {"baidu_111","度小萌女8" },
            {"base_aisbabyxu","许小宝女童9" },
            {"base_aisjinger",  "小倩女10"},
            {"baidu_110","度小童女11" },
                       {"baidu_0", "度女声32" },
                          {"baidu_1", "度男声33" },
                          {"baidu_3", "度逍遥34" },
                          {"baidu_4", "度YY35" }
        };

    }
}
