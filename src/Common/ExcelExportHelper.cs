/*
 * Writes a device list to an .xls workbook with one sheet: a header row at row 0, then one row per
 * device with name, ID, camera states, embedded camera pictures, temperature and humidity text,
 * and addresses. A status cell shows 故障 on error, otherwise the enum's Description via
 * GetEnumDesc. AddPicture embeds each image anchored over its own cell. The workbook is written to
 * path only after every row is built, replacing any existing file.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using VisibilityWPF.DTO;

namespace VisibilityWPF.Common
{
    // <summary>
    // 导出Excel帮助类
    // </summary>
    internal class ExcelExportHelper
    {
        /// <summary>
        /// 导出设备到Excel
        /// </summary>
        /// <param name="myDevices"></param>
        /// <param name="path"></param>
        public static void ExportDevices(IEnumerable<MyDevice> myDevices, string path)
        {

            IWorkbook wb = new HSSFWorkbook();
            ICellStyle style = wb.CreateCellStyle();
            style.Alignment = HorizontalAlignment.Center;
            wb.CreateSheet("我的设备");
            var sheet = wb.GetSheetAt(0);
            // Only columns 0 to 5 get the centred default style and a width of 4096. In units of
            // 1/256 of a character that is 16 characters. Columns 6 to 9 keep the sheet defaults.
            for (int i = 0; i < 6; i++)
            {
                sheet.SetColumnWidth(i, 4096);
                sheet.SetDefaultColumnStyle(i, style);
            }
            var headerrow = sheet.CreateRow(0);
            //0: 设备名称
            //1: 设备ID
            //2: 摄像机1状态
            //3: 摄像机2状态
            //4: 摄像机1图片
            //5: 摄像机2图片
            //6: 摄像机温湿度
            //7: IP
            //8: 推送地址
            //9: 时钟地址
            headerrow.CreateCell(0).SetCellValue("设备名称");
            headerrow.CreateCell(1).SetCellValue("设备ID");
            headerrow.CreateCell(2).SetCellValue("摄像机1");
            headerrow.CreateCell(3).SetCellValue("摄像机2");
            headerrow.CreateCell(4).SetCellValue("摄像机1图片");
            headerrow.CreateCell(5).SetCellValue("摄像机2图片");
            headerrow.CreateCell(6).SetCellValue("当前温湿度");
            headerrow.CreateCell(7).SetCellValue("IP地址");
            headerrow.CreateCell(8).SetCellValue("服务器推送地址");
            headerrow.CreateCell(9).SetCellValue("时钟同步地址");
            // Data rows start at 1 because row 0 holds the headers, and row advances once per
            // device.
            int row = 1;
            foreach (var item in myDevices)
            {
                var rowdata = sheet.CreateRow(row);
                rowdata.CreateCell(0).SetCellValue(item._DeviceName);
                rowdata.CreateCell(1).SetCellValue(item._DeviceSN);
                if (item.IsError1)
                {
                    rowdata.CreateCell(2).SetCellValue("故障");
                }
                else
                {
                    rowdata.CreateCell(2).SetCellValue(item.VisibilityWarning1.GetEnumDesc());
                }

                if (item.IsError2)
                {
                    rowdata.CreateCell(3).SetCellValue("故障");
                }
                else
                {
                    rowdata.CreateCell(3).SetCellValue(item.VisibilityWarning2.GetEnumDesc());
                }
                // A picture is skipped for a faulted camera even when an image is present, so the
                // cell stays empty beside the 故障 status.
                if (item.CameraImage1 != null && !item.IsError1)
                {
                    AddPicture(wb, sheet, item.CameraImage1, 4, row, 4, row);
                }
                if (item.CameraImage2 != null && !item.IsError2)
                {
                    AddPicture(wb, sheet, item.CameraImage2, 5, row, 5, row);
                }
                if (item.ThError)
                {
                    rowdata.CreateCell(6).SetCellValue("故障");
                }
                else
                {
                    rowdata.CreateCell(6).SetCellValue(item.TTString);
                }
                rowdata.CreateCell(7).SetCellValue(item._ip);
                rowdata.CreateCell(8).SetCellValue(item.PushUrl);
                rowdata.CreateCell(9).SetCellValue(item.NTPIP);
                row++;
            }
            // File.Create truncates an existing file. If building the rows throws, nothing is
            // written to disk.
            using (var stream = File.Create(path))
            {
                wb.Write(stream);
            }

        }
        private static void AddPicture(IWorkbook workbook, ISheet sheet, Image image, int startC, int startR, int endC, int endR)
        {
            // JPEG is the label for any RawFormat not listed below, while the bytes are still
            // saved in the image's own format.
            var picturetype = PictureType.JPEG;
            if (image.RawFormat.Equals(ImageFormat.Bmp))
            {
                picturetype = PictureType.BMP;
            }
            if (image.RawFormat.Equals(ImageFormat.Emf))
            {
                picturetype = PictureType.EMF;
            }
            if (image.RawFormat.Equals(ImageFormat.Wmf))
            {
                picturetype = PictureType.WMF;
            }
            if (image.RawFormat.Equals(ImageFormat.Gif))
            {
                picturetype = PictureType.GIF;
            }
            if (image.RawFormat.Equals(ImageFormat.Jpeg))
            {
                picturetype = PictureType.JPEG;
            }
            if (image.RawFormat.Equals(ImageFormat.Png))
            {
                picturetype = PictureType.PNG;
            }
            if (image.RawFormat.Equals(ImageFormat.Tiff))
            {
                picturetype = PictureType.TIFF;
            }
            using var memoryStream = new MemoryStream();
            image.Save(memoryStream, image.RawFormat);
            // AddPicture returns the picture's index in the workbook, which the anchor below
            // refers to.
            int pictureIndex = workbook.AddPicture(memoryStream.ToArray(), picturetype);
            var patriarch = (HSSFPatriarch)sheet.CreateDrawingPatriarch();
            // The anchor spans from the top-left of (startC, startR) to the top-left of (endC + 1,
            // endR + 1). Passing the same column and row, as ExportDevices does, therefore fills
            // exactly one cell.
            HSSFClientAnchor anchor = new(0, 0, 0, 0, startC, startR, endC + 1, endR + 1);
            patriarch.CreatePicture(anchor, pictureIndex);
        }

    }
}
